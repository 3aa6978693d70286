/*
 * Builds a Unity terrain from the area JSON that the host app supplies, and keeps it current.
 * LateUpdate polls the host every 12 frames until JSON arrives. OnApplicationFocus then
 * decompresses the elevation grid, normalises it into a TerrainData, places the camera, and starts
 * an UpdateSlopesAndLiftsJob at the end of the frame; the job calls back loadingJobFinished. Two
 * coroutines keep polling the host: a changed area id or hash reloads the whole scene, queued
 * commands move the camera, and a new slope/lift version reruns the job. Helper methods convert
 * between lat/lon, world positions and heightmap samples, and LateUpdate redraws the lines.
 */
using Vectrosity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.IO;
using Unity.IO.Compression;
using System.Text;

public class CreateTerrain : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so whichever instance wakes last is the one other components reach.
    /// </summary>
    public static CreateTerrain Instance;
    /// <summary>
    /// Threshold on allLines.Count: at 250 or more lines, LateUpdate skips redrawing lines while
    /// the camera is moving and only draws the queued redraw list once it stops.
    /// </summary>
    private int fastDrawLinesIfGreaterThan = 250;

    Texture2D snowTexture;
    Texture2D snowTextureNrm;
    Texture2D forestTexture;
    Texture2D forestTextureNrm;
    Texture2D waterTexture;
    Texture2D waterTextureNrm;
    Texture2D cityTexture;
    /// <summary>
    /// Heightmap samples per terrain unit before stretching: a 512-sample-wide grid gives 512 / 16
    /// = 32 units, then times stretchFactorTerrain.
    /// </summary>
    private int resolutionPerPatch = 16;
    public GameObject loadingText;
    public Transform canvas;
    public MarkerManager markerManager;
    public AppCommunication comms;
    public LocalizedStringProvider stringProvider;
    public FriendAndMeUpdater friendAndMeUpdater;
    public SlopeAndLiftManager slopeAndLiftManager;
    public LineVisibilityChecker lineVisibilityChecker;

    private AppCommunicationService appCommunication;
    private Terrain terrain;
    private TerrainData terrainData;
    private ElevationDataRo elevationDataRo;
    private int heightLayerMask;

    public Texture2D lineTexture;
    public Texture dashTexture;
    public Texture2D liftLineEnd;
    public Material terrainMaterial;
    public Material matTrain;

    /// <summary>
    /// Overwritten in addTerrainWithHeightMap with the terrain's vertical size before the camera is
    /// placed, so 61 only applies until a terrain is built.
    /// </summary>
    private float startingCameraHeight = 61;

    public Color greenPisteColor = new Color32(14, 255, 12, 255);
    public Color bluePisteColor = Color.blue;
    public Color redPisteColor = new Color32(255, 56, 56, 255);
    public Color blackPisteColor = Color.black;
    public Color routePisteColor = new Color32(233, 111, 12, 255);
    public Color liftColor = Color.black;

    /// <summary>
    /// Recomputed from the area's longitude span; multiplies every world x/z coordinate and is
    /// divided back out when world positions are turned into grid positions.
    /// </summary>
    private float stretchFactorTerrain = 2f;
    private List<VectorLine> allLines = new List<VectorLine>();
    /// <summary>
    /// The same list object is given to LineVisibilityChecker in Awake; LateUpdate draws and
    /// empties it once the camera stops.
    /// </summary>
    private List<VectorLine> allLinesNeedingRedraw = new List<VectorLine>();
    private List<VectorLine> allBlobs = new List<VectorLine>();

    private AreaRo area;
    private GameObject cameraObject;

    /// <summary>
    /// Elevation samples above waterConstant have it subtracted, and samples above forestMarker
    /// lose their whole multiple of 10000, before heights are normalised.
    /// </summary>
    private int waterConstant = 20000;
    private int forestMarker = 100000;

    private string loadingTextString;
    /// <summary>
    /// Area boundary in degrees from the area JSON; widthLon and heightLat are the spans used to
    /// turn a lat/lon into a 0..1 fraction of the map.
    /// </summary>
    float topLat;
    float bottomLat;
    float rightLon;
    float leftLon;
    float widthLon;
    float heightLat;
    
    /// <summary>
    /// Values last seen from the host: a new slope/lift version reruns the slope/lift job, while a
    /// new area id or JSON hash reloads the scene.
    /// </summary>
    private int lastVersion;
    private float lastAreaChangeCheck;
    private string lastAreaId;
    private string lastAreaHash;
    private Coroutine areaChangeCoroutine;
    private Coroutine liftSlopeChangeCoroutine;
    private List<MapListener> mapListeners = new List<MapListener>();
    private bool firstInitDone;
    /// <summary>
    /// Set true by LoadingStarted and cleared through SetLoading; while true, LateUpdate draws no
    /// lines. volatile makes reads see writes made on another thread.
    /// </summary>
    private volatile bool loadingInProgress;

    /// <summary>
    /// Cycles through 0..11, so the host is asked for area JSON once every 12 frames while
    /// waitingForInput holds.
    /// </summary>
    private int waitingCounter;
    private bool waitingForInput = true;

    /// <summary>
    /// Registers the singleton, caches the camera and host service, and shares the redraw list; the
    /// host service must exist before LateUpdate starts polling.
    /// </summary>
    public void Awake() {
        CreateTerrain.Instance = this;
        Screen.fullScreen = false;
        cameraObject = Camera.main.gameObject;
        appCommunication = comms.getAppCommunicationService();
        lineVisibilityChecker = GetComponent<LineVisibilityChecker>();
        lineVisibilityChecker.SetLinesNeedingRedraw(allLinesNeedingRedraw);
        heightLayerMask = LayerMask.GetMask("LayerWithHeight");
    }

    public void SetLoading(bool nowLoading) {
        loadingInProgress = nowLoading;
    }

    public bool IsLoadingInProgress() {
        return loadingInProgress;
    }
     
    public void LateUpdate() {
        if (Camera.main == null) {
            return;
        }

        if (Input.GetKeyDown(KeyCode.Escape)) {
            appCommunication.BackTouchedOnMap();
        }

        // Until the host has delivered area JSON, it is asked only once every 12 frames. The first
        // non-null reply starts the build, and the friends' polling, through OnApplicationFocus.
        if (waitingForInput) {
            if (waitingCounter == 0) {
                string js = appCommunication.GetAreaJson();
                if (js != null) {
                    waitingForInput = false;
                    // OnApplicationFocus fetches the JSON again itself, and since waitingForInput
                    // is already false it goes straight to building.
                    OnApplicationFocus(true);
                    friendAndMeUpdater.OnApplicationFocus(true);
                }
            }

            waitingCounter = (waitingCounter + 1) % 12;
        }

        if (Input.GetKeyDown(KeyCode.I)) {
            Debug.Log("lines: " + allLines.Count);
            Debug.Log(allLines[0].name + ": " + allLines[0].active + " " + allLines[0].points3[0] + " " + allLines[0].points3[1]);
        }

        if (!IsLoadingInProgress()) {
            // While the camera moves, every line is redrawn each frame, but only for small line
            // counts; once it stops, only queued lines are drawn and the queue is emptied.
            if (MyCameraController.Instance.didMoveSinceLastFrame) {
                if (allLines.Count < fastDrawLinesIfGreaterThan) {
                    for (var i = 0; i < allLines.Count; i++) {
                        allLines[i].Draw3D();
                    }
                }
            } else {
                if (allLinesNeedingRedraw.Count > 0) {
                    foreach (VectorLine vectorLine in allLinesNeedingRedraw) {
                        vectorLine.Draw3D();
                    }
                    allLinesNeedingRedraw.Clear();
                }
            }
        }
    }

    /// <summary>
    /// Called by Unity on focus changes and once by LateUpdate when the first JSON arrives; a null
    /// JSON before then returns early, so nothing is built without data. Gaining focus builds the
    /// map the first time and afterwards only checks for an area change. Losing focus sets
    /// timeScale to 0 and stops both polling coroutines.
    /// </summary>
    private void OnApplicationFocus(bool focus) {
        string js = appCommunication.GetAreaJson();
        if (waitingForInput) {
            if (js == null) {
                return;
            }

            waitingForInput = false;
        }
        if (focus) {
            if (!firstInitDone) {
                loadingTextString = stringProvider.loading();

                snowTexture = Resources.Load("snow") as Texture2D;
                snowTextureNrm = Resources.Load("snow_NRM2") as Texture2D;
                forestTexture = Resources.Load("forest_texture3") as Texture2D;
                forestTextureNrm = Resources.Load("forest_texture_NRM") as Texture2D;
                waterTexture = Resources.Load("water") as Texture2D;
                waterTextureNrm = Resources.Load("water_NRM") as Texture2D;
                cityTexture = Resources.Load("city") as Texture2D;
                
                // The version and id are recorded before building, so the polling coroutines do
                // not treat the area just loaded as changed.
                lastVersion = appCommunication.GetSlopeLiftVersion();
                lastAreaId = appCommunication.GetAreaId();

                UpdateTerrainFromElevation(js);
                CreateAdditionalItems(js);
                
                // The hash is read after the build, and DoAreaCheck compares against it.
                lastAreaHash = appCommunication.GetAreaJsonHash();
                firstInitDone = true;

            } else {
                // If the area changed while the app was unfocused, this schedules a scene reload.
                DoAreaCheck();
            }

            Time.timeScale = 1;
            // Resetting the stamp lets the first area check after refocus run as soon as Time.time
            // passes 1 second.
            lastAreaChangeCheck = 0f;
            // The handles are kept so that losing focus can stop these coroutines.
            areaChangeCoroutine = StartCoroutine(CheckForAreaOrCommandChangeCoRoutine());
            liftSlopeChangeCoroutine = StartCoroutine(CheckForSlopeOrLiftUpdateCoRoutine());
            if (appCommunication.inDebug()) {
            }
        } else {
            // WaitForSeconds counts scaled time, so with timeScale 0 any polling waits are stalled
            // as well.
            Time.timeScale = 0;
            if (liftSlopeChangeCoroutine != null) {
                StopCoroutine(liftSlopeChangeCoroutine);
                liftSlopeChangeCoroutine = null;
            }
            if (areaChangeCoroutine != null) {
                StopCoroutine(areaChangeCoroutine);
                areaChangeCoroutine = null;
            }
        }
    }

    public void LogIt(string logMessage) {
        appCommunication.log(logMessage);
    }

    /// <summary>
    /// Fires every 0.2 s of scaled time, but CheckForAreaOrCommandChange throttles the real work to
    /// about once per second.
    /// </summary>
    private IEnumerator CheckForAreaOrCommandChangeCoRoutine() {
        while(true) {
            yield return new WaitForSeconds(0.2f);
            CheckForAreaOrCommandChange();
        }
    }


    private IEnumerator CheckForSlopeOrLiftUpdateCoRoutine() {
        while(true) {
            yield return new WaitForSeconds(1f);
            CheckForSlopeOrLiftUpdate();
        }
    }

    private void CheckForAreaOrCommandChange() {
        var now = Time.time;
        // Example: with a stamp of 0 and Time.time 1.1, the check runs and the stamp becomes 1.1,
        // so the next run waits until Time.time passes 2.1. When the area changed, the stamp is
        // left alone because the scene is reloading.
        if (lastAreaChangeCheck + 1 < now) {
            if(DoAreaCheck()) {
                DoCommandCheck(); //only do command check if area check didn't reload the map
                lastAreaChangeCheck = now;
            }
        }
    }
    
    /// <summary>
    /// Takes and clears the host's pending command; the known names send data1 to the matching zoom
    /// method or toggle the main camera object, and unknown names are ignored.
    /// </summary>
    private void DoCommandCheck() {
        string commandJson = appCommunication.GetAndClearCommandJson();
        if (commandJson != null && commandJson.Length > 0) {
            CommandRo commandRo = JsonUtility.FromJson<CommandRo>(commandJson);

            if (commandRo != null) {
                if (commandRo.command == "jumpToFriend") {
                    friendAndMeUpdater.zoomToFriend(commandRo.data1);
                } else if (commandRo.command == "jumpToSlope") {
                    slopeAndLiftManager.zoomToSlope(commandRo.data1);
                } else if (commandRo.command == "jumpToLift") {
                    slopeAndLiftManager.zoomToLift(commandRo.data1);
                } else if (commandRo.command == "jumpToPoi") {
                    markerManager.zoomToPoi(commandRo.data1);
                } else if (commandRo.command == "pause") {
                    Debug.Log("pausing");
                    cameraObject.SetActive(false);
                } else if (commandRo.command == "resume") {
                    Debug.Log("resuming");
                    cameraObject.SetActive(true);
                }
            }
        }
    }


    /// <summary>
    /// Returns true when both id and hash match the loaded ones. Otherwise it hides the map,
    /// destroys all lines, schedules ReloadMap 0.01 s later and returns false, so callers skip work
    /// on the outgoing scene.
    /// </summary>
    private bool DoAreaCheck() {
        string newId = appCommunication.GetAreaId();
        string newHash = appCommunication.GetAreaJsonHash();

        if ((newId != lastAreaId) || (newHash != lastAreaHash)) {
            loadingText.SetActive(true);
            markerManager.canvas.gameObject.SetActive(false);
            terrain.enabled = false;
            VectorLine.Destroy(allLines);
            allLines.Clear();
            VectorLine.Destroy(allBlobs);
            allBlobs.Clear();

            // Invoke looks the method up by name, so renaming ReloadMap means changing this string
            // too.
            Invoke("ReloadMap", 0.01f);
            return false;
        }
        return true;
    }

    public void Test() {
    }

    private void ReloadMap() { 
        // Reloading the active scene recreates this component with its fields reset, so it waits
        // for area JSON again.
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
    }

    /// <summary>
    /// On a new version, the area JSON is re-parsed into area (the terrain stays as it is) and the
    /// slope/lift job is scheduled.
    /// </summary>
    private void CheckForSlopeOrLiftUpdate() {
        int newVersion = appCommunication.GetSlopeLiftVersion();
        if (newVersion != lastVersion) {
            lastVersion = newVersion;
            CreateAdditionalItems(appCommunication.GetAreaJson());
            nextFrameSlopeAndLiftUpdate();
        }
    }

    /// <summary>
    /// Packs the current map state into a new job. The terrain heights and heightmap sizes are read
    /// here on the main thread, and the job gets a reference back to this component.
    /// </summary>
    private void nextFrameSlopeAndLiftUpdate() {
        UpdateSlopesAndLiftsJob job = new UpdateSlopesAndLiftsJob();
        job.elevationDataRo = elevationDataRo;
        job.area = area;
        job.allLines = allLines;
        job.allBlobs = allBlobs;
        job.terrainData = terrainData;
        job.snowTexture = snowTexture;
        job.snowTextureNrm = snowTextureNrm;
        job.forestTexture = forestTexture;
        job.forestTextureNrm = forestTextureNrm;
        job.waterTexture = waterTexture;
        job.waterTextureNrm = waterTextureNrm;
        job.cityTexture = cityTexture;
        job.topLat = topLat;
        job.bottomLat = bottomLat;
        job.rightLon = rightLon;
        job.leftLon = leftLon;
        job.lineTexture = lineTexture;
        job.liftLineEnd = liftLineEnd;
        job.dashTexture = dashTexture;
        job.terrainAlphaMapWidth = terrainData.alphamapWidth;
        job.terrainAlphaMapHeight = terrainData.alphamapHeight;
        job.terrainHeightMapWidth = terrainData.heightmapWidth;
        job.terrainHeightMapHeight = terrainData.heightmapHeight;
        job.terrainHeight = terrainData.heightmapScale.y;
        job.stretchFactor = stretchFactorTerrain;
        job.createTerrain = this;
        // The same US/CA test is used by createLiftPlates.
        job.isNorthAmerican = area.countryId.Equals("US") || area.countryId.Equals("CA");
        job.terrainHeights = terrainData.GetHeights(0, 0, terrainData.heightmapWidth, terrainData.heightmapHeight);
        job.slopeAndLiftManager = this.slopeAndLiftManager;
        StartCoroutine(NextFrameCoroutine(job));
    }

    /// <summary>
    /// Delays StartLoad until the current frame has rendered, including any loading text activated
    /// earlier in that frame.
    /// </summary>
    private IEnumerator NextFrameCoroutine(UpdateSlopesAndLiftsJob job) {
        yield return new WaitForEndOfFrame();
        job.StartLoad();
    }

    //needs to be called from main thread (because of vectorUI)
    public void loadingJobFinished() {
        // Gives the checker the finished line list, enables the terrain, hides the loading text
        // and notifies listeners, then rebuilds the menu if one exists.
        lineVisibilityChecker.SetLines(allLines);
        ShowAllMapEntities();
        if (Menu.Instance != null) {
            Menu.Instance.CreateMenuItems();
        }
    }

    /// <summary>
    /// Latitude maps to x reversed and longitude to z, both in elevation-grid units: lat =
    /// bottomLat gives heightTimeScale 0 and x = elevationDataRo.height, while lat = topLat gives x
    /// = 0. The height comes from the rounded terrain sample, and yOffset is added on top. Used to
    /// place the start camera.
    /// </summary>
    private Vector3 GetMapVectorFromLatLon(float lat, float lon, float yOffset) {
        //gets a vector3 from a map position in lat lon. Yoffset is used to set how high the vector is off the specified lat lon

        float heightTimeScale = (lat - bottomLat) / heightLat;
        float widthTimeScale = (lon - leftLon) / widthLon;
        float z = widthTimeScale * elevationDataRo.width;
        float x = (1 - heightTimeScale) * elevationDataRo.height;

        float height = terrainData.GetHeight(Mathf.RoundToInt((1 - heightTimeScale) * terrainData.heightmapWidth), Mathf.RoundToInt(widthTimeScale * terrainData.heightmapWidth));
        return new Vector3(x * stretchFactorTerrain, height + yOffset, z * stretchFactorTerrain);
    }

    /// <summary>
    /// Only re-parses area; if parsing throws, the previous area stays in use.
    /// </summary>
    private void CreateAdditionalItems(string areaData) {
        if (areaData == null || areaData.Length == 0) {
            return;
        }
        try {
            area = JsonUtility.FromJson<AreaRo>(areaData);
        } catch (System.Exception) {
            //catch any exceptions here if the area.json is out of date and doesn't have the details anymore.
        }
    }

    /// <summary>
    /// Parses the area, sets the bounds, decompresses the elevation, builds the terrain, places the
    /// camera, then schedules slopes and lifts. Empty JSON, a parse failure or bad elevation data
    /// returns early without building a terrain.
    /// </summary>
    private void UpdateTerrainFromElevation(string areaData) {
        if (areaData == null || areaData.Length == 0) {
            return;
        }
        try {
            area = JsonUtility.FromJson<AreaRo>(areaData);
        } catch {
            return;
        }

        topLat = (float) area.boundary.topLat;
        bottomLat = (float) area.boundary.bottomLat;
        rightLon = (float) area.boundary.rightLon;
        leftLon = (float) area.boundary.leftLon;
        widthLon = rightLon - leftLon;
        heightLat = topLat - bottomLat;
        // Example: a span of 0.28 degrees gives a factor of 2, so wider areas get a proportionally
        // larger world.
        stretchFactorTerrain = (rightLon - leftLon) / 0.14f;

        elevationDataRo = decompress(area.elevation);
        if (elevationDataRo == null) {
            return;
        }

        addTerrainWithHeightMap(elevationDataRo);

        // A start position of exactly (0, 0) is treated as unset, and the camera goes to the
        // boundary's centre instead.
        if (area.cameraStartPosition.lat != 0 || area.cameraStartPosition.lon != 0) {
            Camera.main.transform.position = GetMapVectorFromLatLon(area.cameraStartPosition.lat, area.cameraStartPosition.lon, startingCameraHeight);
        } else {
            Camera.main.transform.position = GetMapVectorFromLatLon((topLat + bottomLat) / 2f, (leftLon + rightLon) / 2f, startingCameraHeight); //just in the middle
        }
        // The camera pitches 30 degrees down; a bearing of 0 gives a yaw of -270, which is the
        // same as 90.
        Camera.main.transform.rotation = Quaternion.Euler(30, area.cameraBearing - 270, 0); //+90 to sets north upwards


        // Expects at least one object tagged Draggable and uses only the first one found.
        var cameraController = GameObject.FindGameObjectsWithTag("Draggable")[0].GetComponent<MyCameraController>();
        cameraController.SetTerrain(terrainData, stretchFactorTerrain);

        // Only the first object tagged DeleteAtStart is deactivated.
        var deleted = GameObject.FindGameObjectsWithTag("DeleteAtStart");
        if (deleted.Length > 0) {
            deleted[0].SetActive(false);
        }

        nextFrameSlopeAndLiftUpdate();
    }

    /// <summary>
    /// Replaces any existing terrain and normalises heights to 0..1 between their minimum and
    /// maximum. The terrain is sized grid / resolutionPerPatch × stretch across, with a vertical
    /// size of (max − min) / 15. The map then goes into its loading state.
    /// </summary>
    private void addTerrainWithHeightMap(ElevationDataRo heightData) {
        if (terrain != null) {
            Destroy(terrain.gameObject);
            terrain = null;
            terrainData = null;
        }

        // The first pass finds the min and max of the adjusted heights so the second pass can
        // normalise.
        float minHeight = 100000f;
        float maxHeight = -100000f;

        float[] withScaling = new float[heightData.metres.Length];

        for (int i = 0; i < heightData.metres.Length; i++) {
            float height = heightData.metres[i];
            if (height > forestMarker) {
                // Example: 102345 → 102345 / 10000 = 10 → 102345 − 100000 = 2345; a sample of
                // 21500 takes the water branch and becomes 1500.
                height -= ((int) height / 10000) * 10000;
            } else if (height > waterConstant) {
                height -= waterConstant;
            }

            if (height < minHeight) {
                minHeight = height;
            }
            if (height > maxHeight) {
                maxHeight = height;
            }
        }


        for (int i = 0; i < heightData.metres.Length; i++) {
            int height = heightData.metres[i];
            if (height > forestMarker) {
                height -= height / 10000 * 10000;
            } else if (height > waterConstant) {
                height -= waterConstant;
            }

            // Example: with min 1000 and max 3000, a height of 2000 becomes 0.5.
            withScaling[i] = (height - minHeight) / (maxHeight - minHeight);
        }

        GameObject terrainObj = new GameObject("TerrainObj");
        terrainObj.layer = LayerMask.NameToLayer("LayerWithHeight");

        float terrainSizeX = heightData.width / ((float) resolutionPerPatch);
        float terrainSizeZ = heightData.height / ((float) resolutionPerPatch);
        
        terrainSizeX *= stretchFactorTerrain;
        terrainSizeZ *= stretchFactorTerrain;

        float totalHeight = maxHeight - minHeight;
        // Example: a 3000 m range gives a vertical size of 200, which is also used as the camera's
        // height above the ground.
        float yScale = totalHeight / (15);
        startingCameraHeight = yScale;

        terrainData = new TerrainData();
        terrainData.size = new Vector3(terrainSizeX, yScale, terrainSizeZ);
        terrainData.heightmapResolution = heightData.width + 1;
        terrainData.baseMapResolution = 1024;
        terrainData.SetDetailResolution(1024, resolutionPerPatch); //first number has to be more or equal to second

        // The row-major metres array is transposed so that grid columns (longitude) sit on the
        // first index, matching the lon→z mapping in the conversion methods.
        float[,] terrainValues = new float[heightData.width, heightData.height];
        for (var x = 0; x < heightData.width; x++) {
            for (var y = 0; y < heightData.height; y++) {
                //x and y are reversed! as the lat/lon means this data is all sideways
                terrainValues[x, y] = withScaling[y * heightData.width + x];
            }
        }

        terrainData.SetHeights(0, 0, terrainValues);

        terrain = terrainObj.AddComponent<Terrain>();
        TerrainCollider collider = terrainObj.AddComponent<TerrainCollider>();
        collider.terrainData = terrainData;

        terrain.terrainData = terrainData;
        terrain.materialType = Terrain.MaterialType.Custom;
        terrain.materialTemplate = terrainMaterial;

        // The terrain exists but stays disabled until loadingJobFinished calls ShowAllMapEntities.
        LoadingStarted();

        terrain.castShadows = false;
    }

    /// <summary>
    /// Puts the map into its loading state; ShowAllMapEntities undoes the terrain, loading-text and
    /// listener parts of it.
    /// </summary>
    private void LoadingStarted() {
        loadingInProgress = true;
        terrain.enabled = false;
        VectorLine.Destroy(allLines);
        allLines.Clear();
        VectorLine.Destroy(allBlobs);
        allBlobs.Clear();
        lineVisibilityChecker.StopChecking();

        loadingText.SetActive(true);
        loadingText.GetComponent<Text>().text = loadingTextString;

        foreach (MapListener listener in mapListeners) {
            listener.MapChangedEnabledState(false);
        }
    }

    private void ShowAllMapEntities() {
        terrain.enabled = true;
        loadingText.SetActive(false);

        foreach (MapListener listener in mapListeners) {
            listener.MapChangedEnabledState(true);
        }
    }
    public void createPistePlates(Slope [] slopes) {
        markerManager.createPistePlates(slopes);
    }

    public void createCityLabels(SettlementArea[] areas) {
        markerManager.addCityNamePlate(areas, 0);
    }

    public void createPeakLabels(MountainPeakRo[] peaks) {
        markerManager.addPeaksNamePlate(peaks, 0);
    }

    public void createPOIs(POIRo[] pois) {
        markerManager.addPOIs(pois, 0);
    }

    /// <summary>
    /// Becomes true once elevation data has decompressed and parsed; it stays false if decompress
    /// returned null.
    /// </summary>
    public bool readyForAction() {
        return elevationDataRo != null;
    }

    /// <summary>
    /// Uses the heightmap width for both axes and finds the height by casting a ray down from y =
    /// 15000 over 20000 units against LayerWithHeight. Points on or outside the boundary return
    /// Vector3.zero, and a missed ray returns (0, yOffset, 0). Example: the map centre with
    /// heightmapWidth 513 gives x = z = 256.5 before stretching.
    /// </summary>
    public Vector3 GetWorldPosFromLatLon(float lat, float lon, float yOffset) {
        float heightTimeScale = (lat - bottomLat) / heightLat;
        float widthTimeScale = (lon - leftLon) / widthLon;

        if (widthTimeScale <= 0 || widthTimeScale >= 1 || heightTimeScale <= 0 || heightTimeScale >= 1) {
            return Vector3.zero;
        }

        float x = widthTimeScale * terrainData.heightmapWidth;
        float z = (1 - heightTimeScale) * terrainData.heightmapWidth;
        
        Vector3 seaLevel = Vector3.zero;
        // ray cast from above terrain to find real height from game engine
        Ray ray = new Ray(new Vector3(z * stretchFactorTerrain, 15000, x * stretchFactorTerrain), Vector3.down);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 20000, heightLayerMask)) {
            seaLevel = hit.point;
        }
        
        return new Vector3(seaLevel.x, seaLevel.y + yOffset, seaLevel.z);
    }

    /// <summary>
    /// Bounds are inclusive, unlike GetWorldPosFromLatLon, which rejects points lying exactly on
    /// the edge.
    /// </summary>
    public bool pointInArea(float lat, float lon) {
        return leftLon <= lon && rightLon >= lon && topLat >= lat && bottomLat <= lat;
    }

    /// <summary>
    /// Points outside the area give the screen position of the world origin, because
    /// GetWorldPosFromLatLon returns zero for them.
    /// </summary>
    public Vector3 GetScreenPosFromLatLon(float lat, float lon, float offset) {
        return Camera.main.WorldToScreenPoint(GetWorldPosFromLatLon(lat, lon, offset));
    }

    /// <summary>
    /// Ratings 0–4 map to green, blue, red, black and route colours; any other value falls back to
    /// green.
    /// </summary>
    public Color GetColourForRating(int rating) {
        switch (rating) {
        case 0:
            return greenPisteColor;
        case 1: 
            return bluePisteColor;
        case 2:
            return redPisteColor;
        case 3:
            return blackPisteColor;
        case 4:
            return routePisteColor;
        default:
            return greenPisteColor;
        }
    }

    /// <summary>
    /// This class never removes listeners, and each one is told at the start and end of every load.
    /// </summary>
    public void AddMapListener(MapListener listener) {
        mapListeners.Add(listener);
    }

    #region elevation

    /// <summary>
    /// Trims the input and checks its base64 shape (length a multiple of 4, base64 characters only,
    /// up to three trailing '='). It then decodes, gunzips, reads the bytes as UTF-8 and parses an
    /// ElevationDataRo. Input that fails the check is logged and returns null.
    /// </summary>
    public ElevationDataRo decompress(string gzipBase64) {
        gzipBase64 = gzipBase64.Trim();
        bool isBase64 = gzipBase64.Length % 4 == 0 && System.Text.RegularExpressions.Regex.IsMatch(gzipBase64, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);
        if (!isBase64) {
            Debug.LogError("no base64 string provided for ElevationData");
            Debug.Log(gzipBase64);
            return null;
        }

        byte[] deCompressedBytes = System.Convert.FromBase64String(gzipBase64);
        using (MemoryStream stream = new MemoryStream(deCompressedBytes)) {
            using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress)) {
                using (MemoryStream resultStream = new MemoryStream()) {
                    copyTo(gzipStream, resultStream);
                    string decompressedString = Encoding.UTF8.GetString(resultStream.ToArray());
                    return JsonUtility.FromJson<ElevationDataRo>(decompressedString);
                }
            }
        }
    }

    // used to use CopyTo, but that doesn't exist in this mono version
    private long copyTo(Stream source, Stream destination) {
        // Copies in 2048-byte chunks until Read returns 0; decompress ignores the returned byte
        // total.
        byte[] buffer = new byte[2048];
        int bytesRead;
        long totalBytes = 0;
        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0) {
            destination.Write(buffer, 0, bytesRead);
            totalBytes += bytesRead;
        }
        return totalBytes;
    }

    #endregion

    public void createLiftPlates(Lift[] lifts) {
        markerManager.createLiftMarkers(lifts, area.countryId.Equals("US") || area.countryId.Equals("CA"));
    }

    /// <summary>
    /// Samples the point and its eight neighbours, offset units apart in x and z, and returns the
    /// one with the lowest terrain height; y is copied unchanged. Off-map candidates score 10000
    /// and lose, and if every candidate scores 10000 or more, the input point is returned.
    /// </summary>
    public Vector3 downHillPointFrom(Vector3 point, float offset = 50f) {
        Vector3[] points = {
            new Vector3(point.x, point.y, point.z),
            new Vector3(point.x, point.y, point.z - offset),
            new Vector3(point.x, point.y, point.z + offset),
            new Vector3(point.x - offset, point.y, point.z),
            new Vector3(point.x - offset, point.y, point.z - offset),
            new Vector3(point.x - offset, point.y, point.z + offset),
            new Vector3(point.x + offset, point.y, point.z),
            new Vector3(point.x + offset, point.y, point.z - offset),
            new Vector3(point.x + offset, point.y, point.z + offset),
        };

        Vector3 lowestPoint = point;
        float low = 10000f;

        foreach (Vector3 p in points) {
            float ch = getHeightFromLocalPoint(p);
            if (ch < low) {
                lowestPoint = p;
                low = ch;
            }
        }

        return lowestPoint;
    }

    /// <summary>
    /// The scale factors cancel, so the sample taken is simply (x / stretch, z / stretch) rounded:
    /// with stretch 2, point (100, y, 60) reads GetHeight(50, 30). Points past the width return
    /// 10000.
    /// </summary>
    private float getHeightFromLocalPoint(Vector3 localPoint) {
        if (localPoint.x / stretchFactorTerrain > terrainData.heightmapWidth || localPoint.z / stretchFactorTerrain > terrainData.heightmapWidth) {
            return 10000f;
        }
        float widthTimeScale = localPoint.z / stretchFactorTerrain / terrainData.heightmapWidth;
        float heightTimeScale = (terrainData.heightmapWidth - (localPoint.x / stretchFactorTerrain)) / terrainData.heightmapWidth;
        return terrainData.GetHeight(Mathf.RoundToInt((1 - heightTimeScale) * terrainData.heightmapWidth), Mathf.RoundToInt(widthTimeScale * terrainData.heightmapWidth));
    }

    /// <summary>
    /// Euclidean world distance, converted to longitude units through widthLon / terrain z size,
    /// then multiplied by 111.1.
    /// </summary>
    public float DistanceInKilometers(Vector3 v1, Vector3 v2) {
        float distInRaw = Vector3.Distance(v1, v2);
        distInRaw *= widthLon / terrainData.size.z;
        return distInRaw * 111.1f;
    }

    /// <summary>
    /// Divides out the stretch and the grid dimensions, giving 0..1 grid fractions rather than
    /// degrees: with stretch 2 and width 512, x = 512 gives 0.5.
    /// </summary>
    public Vector2 GetLatLonFromMapVector(Vector3 v) {
        float x = v.x / stretchFactorTerrain;
        float y = v.z / stretchFactorTerrain;
        x /= elevationDataRo.width;
        y /= elevationDataRo.height;
        return new Vector2(x, y);
    }
}

/// <summary>
/// Plain holder pairing a lat/lon with a squared distance.
/// </summary>
public class DistanceResult {
    public float lat;
    public float lon;
    public float distanceSq;

    public DistanceResult(float lat, float lon, float distanceSq) {
        this.lat = lat;
        this.lon = lon;
        this.distanceSq = distanceSq;
    }
}
