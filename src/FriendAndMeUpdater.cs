/*
 * Shows the user and nearby friends as picture plates on a terrain map and keeps a row of friend
 * buttons that fly the camera to a plate. Pictures, the user's location and friends' locations
 * arrive as JSON strings polled from the app communication service; each is compared with the last
 * string seen, so unchanged input is skipped. Friend data is filtered to in-area, recently seen
 * entries, then plates are reused, created or destroyed by name, and buttons are rebuilt only when
 * the set of names changes. A periodic pass groups plates that sit close together on screen, and
 * every camera move reprojects all plates. Polling coroutines run only while the application has
 * focus, and most steps share lastFriendLocationsRo, lastLocationRo, allUserTextureStrings and
 * clusterHolder.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Gets map listener callbacks after Awake registers it with the terrain. Plates hold screen
/// coordinates in transform.position, which is why several methods convert them back with
/// ScreenToWorldPoint.
/// </summary>
public class FriendAndMeUpdater : MonoBehaviour, MapListener {

    /// <summary>
    /// Key for the user's own picture, button and plate in the same dictionaries that are otherwise
    /// keyed by friend name.
    /// </summary>
    private const string KEY_USER_PIC = " userPic";

    public Text debugText;
    public GameObject personPlatePrefab;
    public GameObject myLocationPlatePrefab;
    public GameObject friendButtonPrefab;
    public LocalizedStringProvider stringProvider;

    public GameObject friendMenu;
    public Transform itemCanvas;
    public Transform topLevelItemCanvasTransform;

    public Canvas topLevelItemCanvas;

    public CreateTerrain terrain;
    public AppCommunication comms;
    public Texture2D silhouette;

    private AppCommunicationService appCommunication;

    private GameObject myLocationPlate;
    private LocationRo lastLocationRo;
    private FriendLocationsRo lastFriendLocationsRo;
    private Coroutine locationCheckerCoroutine;
    private Coroutine friendLocationCheckerCoroutine;
    private Coroutine spriteCheckerCoroutine;

    private Coroutine friendZoomCoroutine;
    private Coroutine updateTimeStringCoroutine;
    private Coroutine checkFriendCluster;

    /// <summary>
    /// 15 × 60 × 1000 = 900,000 ms, the window in which a friend counts as recently seen.
    /// </summary>
    private float fifteenMinutesMillis = 15 * 60 * 1000;
    private float flyDuration = 1.5f;
    /// <summary>
    /// Height argument passed to every GetScreenPosFromLatLon call, so plates and cluster centres
    /// project from the same height.
    /// </summary>
    private float plateHeight = 0.4f;
    /// <summary>
    /// Divisors applied to Screen.dpi in Awake, which keeps cluster spacing roughly constant in
    /// physical size across screens.
    /// </summary>
    private float clusterThresholdFactor = 3f;
    private float clusterHeightDeltaFactor = 6.3f;

    /// <summary>
    /// Friend plates keyed by name; UpdateFriendPointers removes any name that is missing from the
    /// latest filtered list.
    /// </summary>
    private Dictionary<string, GameObject> friendNamesToPlates = new Dictionary<string, GameObject>();
    /// <summary>
    /// Scratch collections cleared and refilled on each UpdateFriendPointers call.
    /// </summary>
    private Dictionary<string, GameObject> friendsActive = new Dictionary<string, GameObject>();
    private List<string> friendsPlatesToDelete = new List<string>();
    /// <summary>
    /// Rebuilt on every CheckFriendCluster pass; only friends in a group of two or more get an
    /// entry, so a missing key means the plate sits at its own location.
    /// </summary>
    private Dictionary<string, ClusterForPlate> clusterHolder = new Dictionary<string, ClusterForPlate>();
    private Dictionary<string, Vector3> screenPoints = new Dictionary<string, Vector3>();
    private Vector3 flyingToPoint;
    private Vector3 flyingFromPoint;
    private Quaternion flyingFromRotation;
    private Quaternion flyingToRotation;

    /// <summary>
    /// Unix epoch, used to express the current time in the same milliseconds unit as lastSeen.
    /// </summary>
    private System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    
    /// <summary>
    /// Last raw JSON strings processed; setting them to empty forces the next poll to reprocess
    /// unchanged data.
    /// </summary>
    private string myLastLocation;
    /// <summary>
    /// Lat in x and lon in y of the cluster the user's plate joined; Vector3.zero means the user is
    /// not clustered.
    /// </summary>
    private Vector3 clusteredUserLoc = Vector3.zero;
    private float clusterHeightDelta;
    private float clusterThreshold;
    private string myFriendsLastLocations;
    private string lastPictureJson;

    private bool showingMyLocation;
    /// <summary>
    /// True while the friend buttons are retracted.
    /// </summary>
    private bool menuIn = true;
    
    /// <summary>
    /// Base64 JPEG strings keyed by friend name, plus KEY_USER_PIC for the user; textures are
    /// decoded from these each time a plate or button needs one.
    /// </summary>
    private Dictionary<string, string> allUserTextureStrings = new Dictionary<string, string>();
    private Dictionary<string, bool> showingLocationForFriend = new Dictionary<string, bool>();
    private Dictionary<string, GameObject> currentFriendButtons = new Dictionary<string, GameObject>();

    /// <summary>
    /// Camera pose from the previous LateUpdate, compared to skip reprojection when nothing moved.
    /// </summary>
    private Vector3 lastCameraPosition = Vector3.zero;
    private Quaternion lastCameraRotation = Quaternion.identity;
    
    /// <summary>
    /// Ring colour that marks the user's own plate and button.
    /// </summary>
    private Color32 userRingColour = new Color32(0, 113, 8, 255);

    /// <summary>
    /// Pictures are loaded before any plate exists, so the first plates already have images. If
    /// Screen.dpi reports 0, both cluster values become 0: only the 5 px per-member term of the
    /// cluster test remains, and clustered plates get no offset.
    /// </summary>
    private void Awake() {
        appCommunication = comms.getAppCommunicationService();
        updateSprites();
        terrain.AddMapListener(this);
        clusterHeightDelta = Screen.dpi / clusterHeightDeltaFactor;
        clusterThreshold = Screen.dpi / clusterThresholdFactor;
    }

    /// <summary>
    /// Toggles the menu, sending each button out or back according to menuIn before flipping it.
    /// </summary>
    public void FriendMenuClicked() {
        if (menuIn) {
            moveButtonsOut();
        } else {
            moveButtonsIn();
        }
        menuIn = !menuIn;
    }

    private void moveButtonsOut() {
        foreach (GameObject button in currentFriendButtons.Values) {
            button.GetComponent<FriendButton>().MoveButtonOut();
        }
    }

    private void moveButtonsIn() {
        foreach (GameObject button in currentFriendButtons.Values) {
            button.GetComponent<FriendButton>().MoveButtonIn();
        }
    }

    /// <summary>
    /// A missing payload or picture list adds nothing.
    /// </summary>
    private void createPictureSprites(PicturesRo picRo) {
        if (picRo == null || picRo.pictures == null) {
            return;
        }
        foreach (PictureRo picture in picRo.pictures) {
            addSprite(picture.picture, picture.name);
        }
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate name; inside updateSprites that exception is caught and
    /// reported as no change.
    /// </summary>
    private void addSprite(string jpegString, string spriteKey) {
        allUserTextureStrings.Add(spriteKey, jpegString);
    }

    /// <summary>
    /// The 2×2 texture is only a placeholder that LoadImage resizes. An empty string or undecodable
    /// image data falls back to the shared silhouette, and passing true to LoadImage marks the
    /// texture as no longer readable.
    /// </summary>
    private Texture2D loadTextureFromJpegString(string jpegString) {
        Texture2D tex;

        if (!string.IsNullOrEmpty(jpegString)) {
            tex = new Texture2D(2, 2);
            byte[] imageBytes = System.Convert.FromBase64String(jpegString);
            if (!tex.LoadImage(imageBytes, true)) {
                tex = silhouette;
            }
        } else {
            tex = silhouette;
        }
        return tex;
    }

    /// <summary>
    /// Shows the plate through its VisibilityChecker and flies to the world point recovered from
    /// the plate's screen position. The buttons are always retracted afterwards, even when no plate
    /// was found.
    /// </summary>
    public void zoomToFriend(string friend) {
        if (friend == KEY_USER_PIC) {
            VisibilityChecker visibilityChecker = myLocationPlate.GetComponent<VisibilityChecker>();
            if (visibilityChecker != null) {
                visibilityChecker.Show();
                flyToPoint(Camera.main.ScreenToWorldPoint(myLocationPlate.transform.position));
            }
        } else {
            if (friendNamesToPlates.TryGetValue(friend, out GameObject plate)) {
                VisibilityChecker visibilityChecker = plate.GetComponent<VisibilityChecker>();
                if (visibilityChecker != null) {
                    visibilityChecker.Show();
                    flyToPoint(Camera.main.ScreenToWorldPoint(plate.transform.position));
                }
            }
        }
        moveButtonsIn();
        menuIn = true;
    }

    /// <summary>
    /// The target is the terrain's downhill point within 50 units, raised 20. If the camera is more
    /// than 60 units away, Lerp with ratio 60/d stops it exactly 60 units short of the target on
    /// the line toward the camera; for d = 240, ratio = 0.25, leaving the end 180 units from the
    /// start. Otherwise the camera backs off 60 units from where it is, directly away from the
    /// target, with any downward component halved and flipped upward. The final rotation looks at
    /// the unraised point, and any running flight is stopped first so only one coroutine drives the
    /// camera.
    /// </summary>
    private void flyToPoint(Vector3 exactPoint) {
        Vector3 point = terrain.downHillPointFrom(exactPoint, 50);
        stopZoomToFriend();
        flyingFromPoint = Camera.main.transform.position;
        flyingToPoint = point;
        flyingToPoint.y += 20;
        float distance = Vector3.Distance(flyingToPoint, flyingFromPoint);
        float maxDistance = 60f;
        if (distance > maxDistance) {
            float ratio = maxDistance / distance;
            flyingToPoint = Vector3.Lerp(flyingToPoint, flyingFromPoint, ratio);
        } else {
            Vector3 tempStep = (flyingFromPoint - flyingToPoint);
            if (tempStep.y < 0f) {
                tempStep = new Vector3 (tempStep.x, -(tempStep.y/2), tempStep.z);
            }
            tempStep.Normalize();
            flyingToPoint = flyingFromPoint + (tempStep * maxDistance);
        }
        flyingFromRotation = Camera.main.transform.rotation;
        flyingToRotation = Quaternion.LookRotation(exactPoint - flyingToPoint);
        friendZoomCoroutine = StartCoroutine(FlyToFriend());
    }

    /// <summary>
    /// Eases position and rotation over flyDuration seconds using frame time, then clears the
    /// coroutine handle. Vector3.Slerp interpolates direction and length about the world origin
    /// rather than along a straight line.
    /// </summary>
    private IEnumerator FlyToFriend() {
        float elapsedTime = 0f;
        while (elapsedTime < flyDuration) {
            float t = (elapsedTime / flyDuration);
            Camera.main.transform.position = Vector3.Slerp(flyingFromPoint, flyingToPoint, mrSmooth(t));
            Camera.main.transform.rotation = Quaternion.Slerp(flyingFromRotation, flyingToRotation, mrSmooth(t));
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        stopZoomToFriend();
    }

    /// <summary>
    /// Last-seen labels are relative to the current time, so they are recomputed every 30 seconds
    /// even when no new data arrives.
    /// </summary>
    private IEnumerator UpdateTimings() {
        while (true) {
            if (lastFriendLocationsRo != null) {
                foreach (FriendLocationRo friendRo in lastFriendLocationsRo.locations) {
                    if (friendNamesToPlates.TryGetValue(friendRo.name, out GameObject plate)) {
                        FriendPlate friendPlate = plate.GetComponent<FriendPlate>();
                        friendPlate.SetupPlateLastSeen(convertToFriendlyDuration(friendRo.lastSeen));
                    } 
                }
            }
            yield return new WaitForSeconds(30);
        }
    }

    /// <summary>
    /// Smootherstep 6t⁵ − 15t⁴ + 10t³: 0 at t = 0, 1 at t = 1, 0.5 at t = 0.5, and about 0.1035 at
    /// t = 0.25, with zero speed and acceleration at both ends.
    /// </summary>
    private float mrSmooth(float t) {
        return t * t * t * (t * (6f * t - 15f) + 10f);
    }

    private void stopZoomToFriend() {
        if (friendZoomCoroutine != null) {
            StopCoroutine(friendZoomCoroutine);
            friendZoomCoroutine = null;
        }
    }

    /// <summary>
    /// Rebuilds buttons only when the set of names differs. It checks whether the own-location
    /// button matches showingMyLocation, whether any friend lacks a button, and whether there are
    /// more buttons than names. The first loop returns as soon as a friend has no button, so the
    /// count test that follows only catches leftover buttons.
    /// </summary>
    private void updateFriendButtons() {
        if (lastFriendLocationsRo == null) {
            return;
        }
        if (
            (showingMyLocation && !currentFriendButtons.ContainsKey(KEY_USER_PIC)) ||
            (!showingMyLocation && currentFriendButtons.ContainsKey(KEY_USER_PIC))
            ) {

            refreshFriendButtons();
            return;
        }

        HashSet<string> friendNamesSet = new HashSet<string>();

        foreach (FriendLocationRo friend in lastFriendLocationsRo.locations) {
            friendNamesSet.Add(friend.name);

            if (!currentFriendButtons.ContainsKey(friend.name)) {
                refreshFriendButtons();
                return;
            }
        }
        if (currentFriendButtons.ContainsKey(KEY_USER_PIC)) {
            friendNamesSet.Add(KEY_USER_PIC);
        }

        if (currentFriendButtons.Keys.Count > friendNamesSet.Count) {
            refreshFriendButtons();
        }
    }

    /// <summary>
    /// Destroys every button and rebuilds from index 1, with the user's own button first when
    /// shown. The menu is hidden when no buttons remain, and menuIn resets because the new buttons
    /// start out retracted.
    /// </summary>
    private void refreshFriendButtons() {
        if (lastFriendLocationsRo == null) {
            return;
        }
        menuIn = true;

        foreach (KeyValuePair<string, GameObject> buttonKeyValue in currentFriendButtons) {
            Destroy(buttonKeyValue.Value);
        }
        currentFriendButtons.Clear();
        int buttonNumber = 1;

        if (showingMyLocation) {
            addMenuButton(buttonNumber, KEY_USER_PIC);
            buttonNumber++;
        }

        foreach (FriendLocationRo friend in lastFriendLocationsRo.locations) {
            addMenuButton(buttonNumber, friend.name);
            buttonNumber++;
        }
        if (currentFriendButtons.Count > 0) {
            friendMenu.SetActive(true);
        } else {
            friendMenu.SetActive(false);
        }
    }

    /// <summary>
    /// The ring is taken as the second-to-last Image in the prefab's hierarchy, so that order must
    /// not change. Spacing is measured in screen pixels (rect width × canvas scaleFactor): with
    /// width 70, each step is 70/7 + 70 = 80, so index 1 ends 80 px and index 3 ends 240 px right
    /// of the start.
    /// </summary>
    private void addMenuButton(int index, string friendName) {
        GameObject button = Instantiate(friendButtonPrefab);
        button.transform.SetParent(topLevelItemCanvasTransform, false);
        Image[] userImages = button.GetComponentsInChildren<Image>();
        if (friendName == KEY_USER_PIC) {
            Image ringImage = userImages[userImages.Length - 2];
            ringImage.color = userRingColour;
        }

        RawImage pic = button.GetComponentInChildren<RawImage>();
        if (allUserTextureStrings.TryGetValue(friendName, out string jpegString)) {
            pic.texture = loadTextureFromJpegString(jpegString);
        } else {
            pic.texture = silhouette;
        }
        RectTransform rt = button.GetComponent<RectTransform>();

        FriendButton fb = button.GetComponent<FriendButton>();
        float width = rt.rect.width * topLevelItemCanvas.scaleFactor;
        float distFromFirst = index * (width / 7 + width);
        Vector3 endPos = button.transform.position;
        endPos.x += distFromFirst;
        fb.SetupButton(this, friendName, button.transform.position, endPos);
        currentFriendButtons.Add(friendName, button);
    }

    /// <summary>
    /// Runs after Update so plates follow camera moves in the same frame. Nothing is reprojected
    /// while the terrain is loading or while the camera pose is unchanged.
    /// </summary>
    public void LateUpdate() {
        if (Camera.main == null) {
            return;
        }
        if (!terrain.IsLoadingInProgress()) {
            Vector3 cameraPosition = Camera.main.transform.position;
            Quaternion cameraRotation = Camera.main.transform.rotation;
            if (cameraPosition != lastCameraPosition || cameraRotation != lastCameraRotation) {
                lastCameraPosition = cameraPosition;
                lastCameraRotation = cameraRotation;
                if (lastFriendLocationsRo != null) {
                    UpdateFriendPointersPositions();
                }
                updateMyLocationPosition();
            }
        }
    }

    private void reorderPlatesByCameraDistance() {
        List<Transform> trans = new List<Transform>();
        Dictionary<Transform, float> distanceFromCamera = new Dictionary<Transform, float>();
        foreach (Transform tran in itemCanvas.transform) {
            trans.Add(tran);
            distanceFromCamera.Add(tran, Vector3.Distance(Camera.main.ScreenToWorldPoint(tran.position), Camera.main.transform.position));
            tran.SetParent(null, false);
        }
        trans.Sort(delegate (Transform t1, Transform t2) {
            return distanceFromCamera[t2].CompareTo(distanceFromCamera[t1]);
        });
        foreach (Transform tran in trans) {
            tran.SetParent(itemCanvas.transform, false);
        }
    }

    /// <summary>
    /// When clustered, the user's plate sits one clusterHeightDelta up and left of the cluster
    /// centre, the opposite side from the friends' up-right fan. SetAsFirstSibling draws it beneath
    /// the other plates on the canvas.
    /// </summary>
    private void updateMyLocationPosition() {
        if (lastLocationRo != null && myLocationPlate != null && showingMyLocation) {
            myLocationPlate.GetComponent<VisibilityChecker>().shouldCheck = true;
            if (clusteredUserLoc != Vector3.zero) {
                Vector3 movedCluster = terrain.GetScreenPosFromLatLon(clusteredUserLoc.x, clusteredUserLoc.y, plateHeight);
                movedCluster.x -= clusterHeightDelta;
                movedCluster.y += clusterHeightDelta;
                myLocationPlate.transform.position = movedCluster;
            } else {
                myLocationPlate.transform.position = terrain.GetScreenPosFromLatLon(lastLocationRo.lat, lastLocationRo.lon, plateHeight);
            }
            myLocationPlate.transform.SetAsFirstSibling();
        }
    }

    /// <summary>
    /// Enabling polls both locations at once, before anything is shown. Disabling hides plates and
    /// buttons, but the menu object is only ever switched on here, never off.
    /// </summary>
    public void MapChangedEnabledState(bool enabled) {
        if (enabled) {
            CheckForMyLocationUpdate();
            CheckForFriendsLocationUpdate();
        }
        if (this.currentFriendButtons.Count > 0 && enabled) {
            this.friendMenu.SetActive(enabled);
        }
        foreach (KeyValuePair<string, GameObject> element in friendNamesToPlates) {
            element.Value.SetActive(enabled);
        }
        if (myLocationPlate != null) {
            myLocationPlate.SetActive(enabled);
        }
        foreach (GameObject button in currentFriendButtons.Values) {
            button.SetActive(enabled);
        }
    }

    public void mapAreaChanging() {}

    /// <summary>
    /// Gaining focus starts the pollers (user location every 2 s, friends and pictures every 3 s,
    /// clustering every 0.6 s, labels every 30 s) plus one immediate check. Losing focus stops the
    /// stored ones; the one-shot check is not stored and simply finishes.
    /// </summary>
    public void OnApplicationFocus(bool focus) {
        if (focus) {
            StartCoroutine(CheckIfAnyExternalDataChanged());
            locationCheckerCoroutine = StartCoroutine(CheckForMyLocationUpdateCoroutine());
            friendLocationCheckerCoroutine = StartCoroutine(CheckForMyFriendUpdateCoroutine());
            spriteCheckerCoroutine = StartCoroutine(CheckForSpriteUpdateCoroutine());
            updateTimeStringCoroutine = StartCoroutine(UpdateTimings());
            checkFriendCluster = StartCoroutine(CheckIfCanClusterFriendsCoroutine());
        } else {
            if (locationCheckerCoroutine != null) {
                StopCoroutine(locationCheckerCoroutine);
                locationCheckerCoroutine = null;
            }
            if (friendLocationCheckerCoroutine != null) {
                StopCoroutine(friendLocationCheckerCoroutine);
                friendLocationCheckerCoroutine = null;
            }
            if (spriteCheckerCoroutine != null) {
                StopCoroutine(spriteCheckerCoroutine);
                spriteCheckerCoroutine = null;
            }
            if (updateTimeStringCoroutine != null) {
                StopCoroutine(updateTimeStringCoroutine);
                updateTimeStringCoroutine = null;
            }
            if (checkFriendCluster != null) {
                StopCoroutine(checkFriendCluster);
                checkFriendCluster = null;
            }
        }
    }

    private IEnumerator CheckIfAnyExternalDataChanged() {
        yield return new WaitForEndOfFrame();
        // New pictures rebuild the buttons and clear the cached JSON, so the next location checks
        // rebuild the plates with the new images.
        if (updateSprites()) {
            myFriendsLastLocations = string.Empty;
            myLastLocation = string.Empty;
            refreshFriendButtons();
        }
        // Friends are read before the user's location because SetMyLocationWithJSON →
        // updateFriendButtons does nothing until lastFriendLocationsRo exists.
        CheckForFriendsLocationUpdate();
        CheckForMyLocationUpdate();
    }

    /// <summary>
    /// Each wait is followed by an end-of-frame wait, so checks run after that frame's rendering.
    /// Nothing is polled while no main camera exists.
    /// </summary>
    private IEnumerator CheckForMyFriendUpdateCoroutine() {
        while (true) {
            if (Camera.main != null) {
                CheckForFriendsLocationUpdate();
            }
            yield return new WaitForSeconds(3);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// New pictures clear both cached location strings. The next location polls then recreate the
    /// user's plate and reapply friend images from the new strings.
    /// </summary>
    private IEnumerator CheckForSpriteUpdateCoroutine() {
        while (true) {
            if (Camera.main != null && updateSprites()) {
                myFriendsLastLocations = string.Empty;
                myLastLocation = string.Empty;
                refreshFriendButtons();
            }
            yield return new WaitForSeconds(3);
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator CheckForMyLocationUpdateCoroutine() {
        while (true) {
            if (Camera.main != null) {
                CheckForMyLocationUpdate();
            }
            yield return new WaitForSeconds(2);
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator CheckIfCanClusterFriendsCoroutine() {
        while (true) {
            if (Camera.main != null) {
                CheckFriendCluster();
            }
            yield return new WaitForSeconds(0.6f);
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Greedy clustering in screen space. Each friend not already clustered seeds a group and takes
    /// later unclustered friends whose distance to the seed (not the group centre) is under
    /// clusterThreshold + memberCount·5. With threshold 100, the second member must be within 105
    /// px and the third within 110 px. A group of two or more stores its averaged lat/lon, member
    /// order and names for every member. The first seed, grouped or alone, that is within the same
    /// distance of the user's screen position claims the user's plate. Plates are then repositioned
    /// immediately.
    /// </summary>
    private void CheckFriendCluster() {
        clusterHolder.Clear();
        screenPoints.Clear();
        if (lastFriendLocationsRo == null) {
            return;
        }
        bool clusteredMyLocation = false;
        Vector3 userLoc = Vector3.zero;
        if (lastLocationRo != null) {
            userLoc = terrain.GetScreenPosFromLatLon(lastLocationRo.lat, lastLocationRo.lon, plateHeight);
        }
        foreach (FriendLocationRo friendRo in lastFriendLocationsRo.locations) {
            // Screen positions are computed once per pass, because the pairwise loop reads each
            // one many times.
            screenPoints.Add(friendRo.name, terrain.GetScreenPosFromLatLon(friendRo.lat, friendRo.lon, plateHeight));
        }
        for (int i = 0; i < lastFriendLocationsRo.locations.Length; i++) {
            FriendLocationRo friendRo = lastFriendLocationsRo.locations[i];
            if (!clusterHolder.ContainsKey(friendRo.name)) {
                int memberCount = 1;
                float avLat = friendRo.lat;
                float avLon = friendRo.lon;
                Vector3 screenPosOne = screenPoints[friendRo.name];
                List<FriendLocationRo> members = new List<FriendLocationRo>();
                members.Add(friendRo);
                for (int j = i + 1; j < lastFriendLocationsRo.locations.Length; j++) {
                    FriendLocationRo friendRoTwo = lastFriendLocationsRo.locations[j];
                    if (!clusterHolder.ContainsKey(friendRoTwo.name)) {
                        Vector3 screenPosTwo = screenPoints[friendRoTwo.name];
                        float distance = Vector3.Distance(screenPosOne, screenPosTwo);
                        if (distance < clusterThreshold + (memberCount)*5) {
                            memberCount++;
                            avLat += friendRoTwo.lat;
                            avLon += friendRoTwo.lon;
                            members.Add(friendRoTwo);
                        }
                    }
                }
                float avLatLocation = friendRo.lat;
                float avLonLocation = friendRo.lon;
                if (memberCount > 1) {
                    // Members are ordered by lastSeen before positions are handed out, so position
                    // 0 (at the centre, drawn on top) goes to the earliest-sorted member.
                    members.Sort(new FriendLocationOrdering());
                    avLatLocation = avLat / memberCount;
                    avLonLocation = avLon / memberCount;
                    List<String> memberNames = new List<String>();
                    foreach (FriendLocationRo member in members) {
                        memberNames.Add(member.name);
                    }
                    int j = 0;
                    foreach (FriendLocationRo member in members) {
                        clusterHolder.Add(member.name, new ClusterForPlate(avLatLocation, avLonLocation, j, memberCount, memberNames));
                        j++;
                    }
                }
                // For a lone seed, memberCount is 1 and the averages equal its own lat/lon.
                // userLoc is zero when no own location is known, which disables this test.
                if (!clusteredMyLocation && userLoc != Vector3.zero && Vector3.Distance(screenPosOne, userLoc) < (clusterThreshold + (memberCount) * 5)) {
                    clusteredUserLoc = new Vector3(avLatLocation, avLonLocation, 2f);
                    clusteredMyLocation = true;
                }
            }
        }
        if (!clusteredMyLocation) {
            clusteredUserLoc = Vector3.zero;
        }
        UpdateFriendPointersPositions();
        updateMyLocationPosition();

    }

    /// <summary>
    /// Empty or unchanged JSON is ignored. While the terrain isn't ready the string is not
    /// recorded, so the next poll retries it. The plate is destroyed and recreated on every change;
    /// when the location is outside the map area, no plate is made and updateFriendButtons drops
    /// the user's button.
    /// </summary>
    public void SetMyLocationWithJSON(string location) {
        if (!string.IsNullOrEmpty(location) && location != myLastLocation && terrain.readyForAction()) {
            LocationRo myLocationRo = JsonUtility.FromJson<LocationRo>(location);
            if (myLocationRo == null) {
                return;
            }
            myLastLocation = location;
            lastLocationRo = myLocationRo;
            Vector3 plateLocation = terrain.GetWorldPosFromLatLon(lastLocationRo.lat, lastLocationRo.lon, 0f);
            showingMyLocation = terrain.pointInArea(lastLocationRo.lat, lastLocationRo.lon);
            if (myLocationPlate != null) {
                Destroy(myLocationPlate);
                myLocationPlate = null;
            }
            if (showingMyLocation && myLocationPlate == null) {
                myLocationPlate = Instantiate(myLocationPlatePrefab);
                myLocationPlate.GetComponentInChildren<Button>().interactable = false;
                myLocationPlate.transform.SetParent(itemCanvas, false);
            }
            if (myLocationPlate != null) {
                updateMyLocationPosition();
                myLocationPlate.GetComponent<VisibilityChecker>().SetLocation(plateLocation);
                Image[] userImages = myLocationPlate.GetComponentsInChildren<Image>();
                // Same prefab ordering rule as addMenuButton: the second-to-last Image is the
                // ring.
                Image ringImage = userImages[userImages.Length - 2];
                ringImage.color = userRingColour;
                RawImage rawImage = myLocationPlate.GetComponentInChildren<RawImage>();
                if (allUserTextureStrings.TryGetValue(KEY_USER_PIC, out string jpegString)) {
                    rawImage.texture = loadTextureFromJpegString(jpegString);
                }
            }
            updateFriendButtons();
        }
    }

    private void CheckForMyLocationUpdate() {
        string location = appCommunication.GetMyLocationJson();
        SetMyLocationWithJSON(location);
    }

    private void CheckForFriendsLocationUpdate() {
        string friendsLocationsJson = appCommunication.GetFriendsLocationJson();
        SetFriendsLocationsWithJSON(friendsLocationsJson);
    }

    /// <summary>
    /// The raw string is recorded before parsing, so the same payload is never parsed twice even if
    /// it produces null.
    /// </summary>
    public void SetFriendsLocationsWithJSON(string locations) {
        if (locations != myFriendsLastLocations && terrain.readyForAction()) {
            myFriendsLastLocations = locations;
            FriendLocationsRo friendsLocationsRo = JsonUtility.FromJson<FriendLocationsRo>(locations);
            if (friendsLocationsRo != null) {
                lastFriendLocationsRo = filterOutOfAreaOrStaleFriends(friendsLocationsRo);
                updateFriendButtons();
                UpdateFriendPointers();
            }
        }
    }

    /// <summary>
    /// Keeps friends whose lastSeen (Unix ms) is newer than now − 900,000 and whose position is
    /// inside the map area. A friend seen 20 minutes ago has lastSeen = now − 1,200,000, which is
    /// below the threshold, so it is dropped.
    /// </summary>
    private FriendLocationsRo filterOutOfAreaOrStaleFriends(FriendLocationsRo friendsLocationsRo){
        showingLocationForFriend.Clear();
        List<FriendLocationRo> locationsList = new List<FriendLocationRo>();
        double staleThreshold = (DateTime.UtcNow - epochStart).TotalMilliseconds - fifteenMinutesMillis;
        foreach (FriendLocationRo friendRo in friendsLocationsRo.locations) {
            if (long.Parse(friendRo.lastSeen) > staleThreshold && terrain.pointInArea(friendRo.lat, friendRo.lon)) {
                locationsList.Add(friendRo);
                showingLocationForFriend.Add(friendRo.name, true);
            }
        }
        return new FriendLocationsRo(locationsList.ToArray());
    }

    private void MovePersonPointerToLocation(GameObject personPointer, float lat, float lon) {
        personPointer.transform.position = terrain.GetScreenPosFromLatLon(lat, lon, plateHeight);
    }

    /// <summary>
    /// Returns true only when a new, non-empty picture JSON parsed without an exception. The
    /// previous strings are cleared before parsing, and the user's picture is stored under
    /// KEY_USER_PIC.
    /// </summary>
    private bool updateSprites() {
        string pictureJson = appCommunication.GetFriendPicturesJson();
        if (string.IsNullOrEmpty(pictureJson)) {
            return false;
        }
        if (pictureJson != lastPictureJson) {
            lastPictureJson = pictureJson;
            allUserTextureStrings.Clear();
            try {
                PicturesRo picRo = JsonUtility.FromJson<PicturesRo>(pictureJson);
                addSprite(picRo.myPicture, KEY_USER_PIC);
                createPictureSprites(picRo);
            } catch {
                return false;
            }
            return true;
        }
        return false;
    }

    private void reloadSceneIfSpritesChange(string pictureJson) {
        if (pictureJson != lastPictureJson) {
            SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        }
    }

    private void decodePictures(string pictureJson) {
        allUserTextureStrings.Clear();
        try {
            PicturesRo picRo = JsonUtility.FromJson<PicturesRo>(pictureJson);
            addSprite(picRo.myPicture, KEY_USER_PIC);
            createPictureSprites(picRo);
        } catch {
        }
    }

    /// <summary>
    /// Compares lastSeen as strings. For digit strings of equal length this matches numeric order,
    /// earliest first.
    /// </summary>
    public class FriendLocationOrdering : IComparer<FriendLocationRo> {
        public int Compare(FriendLocationRo x, FriendLocationRo y) {
            return x.lastSeen.CompareTo(y.lastSeen); 
        }
    }

    /// <summary>
    /// Plates are reused by name and fully re-set-up on every call, so name, time label and image
    /// always reflect the latest data.
    /// </summary>
    private void UpdateFriendPointers() {
        friendsActive.Clear();
        friendsPlatesToDelete.Clear();
        if (lastFriendLocationsRo != null) {
            foreach (FriendLocationRo friendRo in lastFriendLocationsRo.locations) {
                GameObject friendPlate;
                if (!friendNamesToPlates.TryGetValue(friendRo.name, out friendPlate)) {
                    friendPlate = Instantiate(personPlatePrefab);
                    friendPlate.transform.SetParent(itemCanvas, false);
                    friendPlate.transform.SetAsLastSibling();
                    friendNamesToPlates.Add(friendRo.name, friendPlate);
                }
                friendPlate.GetComponent<VisibilityChecker>().SetLocation(terrain.GetWorldPosFromLatLon(friendRo.lat, friendRo.lon, 0f));

                FriendPlate plateScript = friendPlate.GetComponent<FriendPlate>();
                plateScript.SetupUpdater(this);
                plateScript.SetupPlateName(friendRo.name);
                plateScript.SetupPlateLastSeen(convertToFriendlyDuration(friendRo.lastSeen));
                if (allUserTextureStrings.TryGetValue(friendRo.name, out string jpegString)) {
                    plateScript.SetupPlateUserImage(loadTextureFromJpegString(jpegString));
                } else {
                    plateScript.SetupPlateUserImage(silhouette);
                }

                MovePersonPointerToLocation(friendPlate, friendRo.lat, friendRo.lon);
                friendsActive.Add(friendRo.name, friendPlate);
            }
        }
        //check to see if any plates should be deleted.
        foreach (KeyValuePair<string, GameObject> element in friendNamesToPlates) {
            if (!friendsActive.ContainsKey(element.Key)) {
                friendsPlatesToDelete.Add(element.Key);
            }
        }

        foreach (string name in friendsPlatesToDelete) {
            GameObject plateToDelete;
            if (friendNamesToPlates.TryGetValue(name, out plateToDelete)) {
                friendNamesToPlates.Remove(name);
                Destroy(plateToDelete);
            }
        }
    }

    /// <summary>
    /// Requires lastFriendLocationsRo to be non-null. A clustered plate at position p moves
    /// p·clusterHeightDelta right and up from the cluster centre. Its sibling index memberCount − p
    /// draws lower positions on top: with 3 members, positions 0, 1 and 2 get indexes 3, 2 and 1.
    /// </summary>
    public void UpdateFriendPointersPositions() {
        foreach (FriendLocationRo friendRo in lastFriendLocationsRo.locations) {
            if (friendNamesToPlates.TryGetValue(friendRo.name, out GameObject plateObj)) {
                plateObj.GetComponent<VisibilityChecker>().shouldCheck = true;
                if (clusterHolder.TryGetValue(friendRo.name, out ClusterForPlate cluster)) {
                    Vector3 moveToLocation = terrain.GetScreenPosFromLatLon(cluster.lat, cluster.lon, plateHeight);
                    moveToLocation.x += clusterHeightDelta * (cluster.position);
                    moveToLocation.y += clusterHeightDelta * (cluster.position);
                    plateObj.transform.position = moveToLocation;
                    plateObj.transform.SetSiblingIndex(cluster.memberCount - cluster.position);
                } else {
                    MovePersonPointerToLocation(plateObj, friendRo.lat, friendRo.lon);
                }
            }
        }
    }

    /// <summary>
    /// Anything within the 10 s fudge (including future timestamps) or under 60 s reads as just
    /// now. Under 55 minutes gives truncated minutes, so 3,000,000 ms is 50 minutes. From 55 to 89
    /// minutes it reads as 1 hour. Beyond that, hours are truncated: 100 minutes gives 1 and 150
    /// minutes gives 2.
    /// </summary>
    private string convertToFriendlyDuration(string millisString) {
        long lastModified = long.Parse(millisString);
        double now = (DateTime.UtcNow - epochStart).TotalMilliseconds;
        double fudge = 10000;
        double millisAgo = now - lastModified;

        if ((lastModified + fudge) > now) {
            return this.stringProvider.justNow();
        }
        double secondsAgo = millisAgo / 1000;
        if (secondsAgo < 60) {
            return this.stringProvider.justNow();
        }
        double minutesAgo = secondsAgo / 60;
        if (minutesAgo < 55) {
            int minutes = (int)minutesAgo;
            return minutes + this.stringProvider.minute() + " " + this.stringProvider.ago();
        }
        if (minutesAgo < 90) {
            return 1 + this.stringProvider.hour() + " " + this.stringProvider.ago();
        }
        double trueHours = minutesAgo / 60;
        int hours = (int)trueHours;
        return hours + this.stringProvider.hour() + " " + this.stringProvider.ago();
    }

    /// <summary>
    /// A click on a clustered plate is forwarded to every member's FriendPlate, including the
    /// clicked one. Returning true tells the caller the click was handled as a cluster; a plate
    /// that isn't clustered returns false.
    /// </summary>
    public bool passClicksToCluster(string name) {
        if (clusterHolder.ContainsKey(name)) {
            foreach (string tempName in clusterHolder[name].names) {
                if (friendNamesToPlates.TryGetValue(tempName, out GameObject plateObj)) {
                    plateObj.GetComponent<FriendPlate>().handleClick();
                }
            }
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Runs the full rebuild in sequence. refreshFriendButtons at the end rebuilds the buttons
    /// unconditionally, whatever updateFriendButtons decided.
    /// </summary>
    public void UpdateUIInEditor() {
        updateFriendButtons();
        UpdateFriendPointers();
        UpdateFriendPointersPositions();
        refreshFriendButtons();
    }
}
