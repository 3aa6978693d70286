/*
 * Drives the main camera over a stretched terrain from TouchScript gestures, the mouse wheel and
 * scripted flights. The gesture handlers move, pitch, yaw or pull the camera, and most then clamp
 * it with KeepWithinBoundsAndAboveTerrain, which needs SetTerrain to have run first. Update
 * compares position, rotation and field of view with the previous frame and, on any change, calls
 * UpdateView so that marker and line visibility are recomputed; didMoveSinceLastFrame passes this
 * on to other code. FlyToPoint works out a viewpoint near a target and animates there with a
 * static coroutine run on Instance.
 */
using UnityEngine;
using TouchScript.Gestures;
using System;
using System.Collections;

public class MyCameraController : MonoBehaviour
{
    float PanSpeed = 0.1f;
    float UpDownSpeed = 0.05f;
    float ZoomPokemonSpeed = 0.2f;
    float ZoomSpeed = 90f;
    float maxHeight = 300f;
    /// <summary>
    /// The camera is kept at least this far above the sampled terrain height and at most maxHeight,
    /// and edgeDistance inside the x/z edges.
    /// </summary>
    float minHeightOffset = 5f;
    float edgeDistance = 50f;
    public bool didMoveSinceLastFrame;


    //The gestures to recognise
    public ScreenTransformGesture ManipulationGesture;
    public ScreenTransformGesture TwoFingerRotateGesture;
    public ScreenTransformGesture TwoFingerPanGesture;
    public ScreenTransformGesture ZoomGesture;
    public ScreenTransformGesture UpAndDownGesture;
    public PressGesture pressGesture;
    public ReleaseGesture releaseGesture;
    float lastPress = 0;
    Vector2 lastTouch = Vector2.zero;
    public GameObject dragHelper;
    Terrain terrain;
    TerrainData terrainData;
    float stretchFactor;
    float terrainMapHeightStretched, terrainMapWidthStretched;

    int touchLayerMask;
    int heightLayerMask;

    /// <summary>
    /// Set by a quick double press; while it is set, one-finger drags move the camera along the
    /// view axis instead of panning. A release or any other gesture clears it.
    /// </summary>
    bool pokemonZoomMode = false;
    /// <summary>
    /// Zoom pivot, picked once per pinch. Vector3.zero means it has not been picked yet, and a
    /// release resets it to that.
    /// </summary>
    Vector3 standardZoomCentre = Vector3.zero;
    float mouseScrollDelta = 1f;

    public static MyCameraController Instance;
    static float flyDuration = 1.5f;
    static Vector3 flyingToPoint;
    static Vector3 flyingFromPoint;
    static Quaternion flyingFromRotation, flyingToRotation;
    static Coroutine zoomCoroutine;

    Vector3 lastPosition;
    Quaternion lastRotation;
    float lastFieldOfView;
    float newFieldOfView;
    float zoomTo;

    private void Awake()
    {

        touchLayerMask = LayerMask.GetMask("DraggableSurface");
        heightLayerMask = LayerMask.GetMask("LayerWithHeight");
        Instance = this;
        newFieldOfView = Camera.main.fieldOfView;
    }

    // MARK: - Public


    public void SetTerrain(TerrainData terrainData, float stretchFactor)
    {
        this.terrainData = terrainData;
        this.stretchFactor = stretchFactor;
        // In KeepWithinBoundsAndAboveTerrain the heightmap height bounds x and the width bounds z,
        // both in world units after stretching.
        terrainMapHeightStretched = terrainData.heightmapHeight * stretchFactor;
        terrainMapWidthStretched = terrainData.heightmapWidth * stretchFactor;

        //Move the dragHelper gameobject into the centre of the terrain
        dragHelper.transform.position = new Vector3(terrainData.size.x / 2f, 0, terrainData.size.z / 2f);
        dragHelper.transform.localScale = new Vector3(terrainData.size.x / 10f, 1, terrainData.size.z / 10f);
    }

    void OnEnable()
    {
        TwoFingerRotateGesture.Transformed += twoFingerRotateHandler;
        ManipulationGesture.Transformed += manipulationTransformedHandler;
        TwoFingerPanGesture.Transformed += twoFingerUpDownHandler;
        ZoomGesture.Transformed += zoomHandler;
        UpAndDownGesture.Transformed += upAndDownHandler;
        pressGesture.Pressed += pressGestureHandler;
        releaseGesture.Released += releaseGestureHandler;
    }

    void OnDisable()
    {
        TwoFingerRotateGesture.Transformed -= twoFingerRotateHandler;
        ManipulationGesture.Transformed -= manipulationTransformedHandler;
        TwoFingerPanGesture.Transformed -= twoFingerUpDownHandler;
        ZoomGesture.Transformed -= zoomHandler;
        UpAndDownGesture.Transformed -= upAndDownHandler;
        pressGesture.Pressed -= pressGestureHandler;
        releaseGesture.Released -= releaseGestureHandler;
    }

    // MARK: - Private functions

    void pressGestureHandler(object sender, EventArgs e)
    {
        //If we press in a very similar spot in a 0.3 second timeframe, we activate the charging thing
        float currentTime = Time.time;
        // Example: a second press 0.2 s later and 30 px from the first turns the mode on. The time
        // and position are recorded on every press, whether or not the mode turns on.
        if (currentTime - lastPress < 0.3f && Vector2.Distance(lastTouch, pressGesture.ScreenPosition) < 50f)
        {
            pokemonZoomMode = true;
        }
        lastTouch = pressGesture.ScreenPosition;
        lastPress = Time.time;
    }

    void releaseGestureHandler(object sender, EventArgs e)
    {
        pokemonZoomMode = false;
        standardZoomCentre = Vector3.zero;
    }


    // touchMove
    void manipulationTransformedHandler(object sender, EventArgs e)
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            return;
        }
        if (terrainData == null)
        {
            return;
        }

        if (pokemonZoomMode)
        {
            Vector3 pointToMoveTowards = cam.transform.forward;
            // Dragging down (a negative y delta) moves the camera forward: a 10 px drag moves it 2
            // units along the view axis.
            pointToMoveTowards *= (-ManipulationGesture.DeltaPosition.y * ZoomPokemonSpeed);
            cam.transform.position += pointToMoveTowards;
        }
        else
        {
            float desiredHeight = 0;
            Ray ray = cam.ScreenPointToRay(ManipulationGesture.PreviousScreenPosition);
            // The ground height under the finger raises the drag plane to that elevation, so the
            // grabbed spot keeps up with the finger on slopes.
            if (Physics.Raycast(ray, out RaycastHit hitGround, 20000, heightLayerMask))
            {
                desiredHeight = hitGround.point.y;
            }
            dragHelper.transform.position = new Vector3(terrainData.size.x / 2f, desiredHeight, terrainData.size.z / 2f);

            Vector3 start = Vector3.zero;
            Ray startRay = cam.ScreenPointToRay(ManipulationGesture.PreviousScreenPosition);
            if (Physics.Raycast(startRay, out RaycastHit hitStart, 20000, touchLayerMask))
            {
                start = hitStart.point;
            }

            Vector3 end = Vector3.zero;
            Ray endRay = cam.ScreenPointToRay(ManipulationGesture.ScreenPosition);
            if (Physics.Raycast(endRay, out RaycastHit hitEnd, 20000, touchLayerMask))
            {
                end = hitEnd.point;
            }

            // Moving the camera by the opposite of the finger's travel on the plane keeps the
            // grabbed point under the finger. If the end ray misses, the camera stays put.
            if (end != Vector3.zero)
            {
                Vector3 pointToMoveTowards = (end - start);
                cam.transform.position -= pointToMoveTowards;
            }
        }

        KeepWithinBoundsAndAboveTerrain();
    }

    void twoFingerUpDownHandler(object sender, EventArgs e)
    {
        if (Camera.main == null)
        {
            return;
        }
        Camera cam = Camera.main;

        pokemonZoomMode = false;

        Transform thisTransform = cam.transform;

        Vector3 delta = TwoFingerPanGesture.DeltaPosition;
        Vector3 rotation = thisTransform.rotation.eulerAngles;
        // Pitch only: a 100 px vertical delta adds 5 degrees, and the angle is then held between
        // 15 and 50. This path does not run the bounds clamp.
        rotation.x += delta.y * UpDownSpeed;

        rotation.x = Mathf.Clamp(rotation.x, 15, 50);

        thisTransform.rotation = Quaternion.Euler(rotation);
    }

    void twoFingerRotateHandler(object sender, EventArgs e)
    {
        if (Camera.main == null)
        {
            return;
        }
        Camera cam = Camera.main;

        pokemonZoomMode = false;

        Transform thisTransform = cam.transform;

        Vector2 screenCenter = TwoFingerRotateGesture.ScreenPosition;
        Vector3 rotateAroundPoint = Vector3.zero;
        Ray ray = Camera.main.ScreenPointToRay(screenCenter);
        // Yaw turns about the ground point under the gesture centre, or about the world origin if
        // the ray misses.
        if (Physics.Raycast(ray, out RaycastHit hit, 20000, heightLayerMask))
        {
            rotateAroundPoint = hit.point;
        }

        thisTransform.RotateAround(rotateAroundPoint, Vector3.up, TwoFingerRotateGesture.DeltaRotation);

        KeepWithinBoundsAndAboveTerrain();
    }

    void zoomHandler(object sender, EventArgs e)
    {
        if (Camera.main == null)
        {
            return;
        }
        Camera cam = Camera.main;

        pokemonZoomMode = false;

        // The pivot is taken from TwoFingerRotateGesture's position, not ZoomGesture's, and is
        // kept until release.
        if (standardZoomCentre.Equals(Vector3.zero))
        {
            Vector2 screenCenter = TwoFingerRotateGesture.ScreenPosition;
            Ray ray = Camera.main.ScreenPointToRay(screenCenter);
            if (Physics.Raycast(ray, out RaycastHit hit, 20000, heightLayerMask))
            {
                standardZoomCentre = hit.point;
            }
        }

        float onCenterDistance = 100;
        float mul = 1;
        float distanceToCenter = Vector3.Distance(Camera.main.transform.position, standardZoomCentre);
        // Within 100 units of the pivot the step shrinks linearly: at 40 units mul is 1 - 60/100 =
        // 0.4, and it reaches 0 at the pivot.
        if (distanceToCenter < onCenterDistance)
        {
            mul = 1f - ((onCenterDistance - distanceToCenter) / onCenterDistance);
        }

        mul = Mathf.Clamp(mul, 0f, 1f);

        // A scale delta of 1.05 moves the camera 0.05*90*mul units toward the pivot. A pinch below
        // 1 gives a negative distance, which MoveTowards turns into a move away.
        cam.transform.position = Vector3.MoveTowards(cam.transform.position, standardZoomCentre, (ZoomGesture.DeltaScale - 1) * ZoomSpeed * mul);

        KeepWithinBoundsAndAboveTerrain();
    }

    void upAndDownHandler(object sender, EventArgs e)
    {
        if (Camera.main == null)
        {
            return;
        }
        Camera cam = Camera.main;

        pokemonZoomMode = false;

        Transform thisTransform = cam.transform;

        Vector3 delta = UpAndDownGesture.DeltaPosition;
        Vector3 position = thisTransform.position;
        // A vertical drag moves the camera 0.1 units per pixel, opposite to the finger's y.
        position.y -= delta.y * PanSpeed;
        thisTransform.position = position;

        KeepWithinBoundsAndAboveTerrain();
    }

    void KeepWithinBoundsAndAboveTerrain()
    {
        if (terrainData == null)
        {
            return;
        }
        Camera cam = Camera.main;
        Vector3 position = cam.transform.position;
        //KEEP WITHIN X/Z

        if (position.z < edgeDistance)
        {
            position.z = edgeDistance;
        }
        if (position.z > terrainMapWidthStretched - edgeDistance)
        {
            position.z = terrainMapWidthStretched - edgeDistance;
        }
        if (position.x < edgeDistance)
        {
            position.x = edgeDistance;
        }
        if (position.x > terrainMapHeightStretched - edgeDistance)
        {
            position.x = terrainMapHeightStretched - edgeDistance;
        }
        // The heightmap is sampled at the position divided by stretchFactor and rounded: with a
        // factor of 2, x 200 reads sample 100. The ceiling is applied after the floor, so
        // maxHeight wins where the terrain rises above 295.
        float heightAtCamera = terrainData.GetHeight(Mathf.RoundToInt(position.x / stretchFactor), Mathf.RoundToInt(position.z / stretchFactor));
        if (heightAtCamera + minHeightOffset > position.y)
        {
            position.y = heightAtCamera + minHeightOffset;
        }
        if (position.y > maxHeight)
        {
            position.y = maxHeight;
        }
        cam.transform.position = position;
    }

    void Update()
    {

        //MARK: -  WINDOWS
        mouseScrollDelta = Input.mouseScrollDelta.y;
        if (mouseScrollDelta != 0)
        {
            // Each wheel unit changes the field of view by 3 degrees, clamped to 8–90; a positive
            // wheel delta widens the view.
            zoomTo = 3 * mouseScrollDelta;
            newFieldOfView += zoomTo;
            newFieldOfView = Mathf.Clamp(newFieldOfView, 8, 90);
            Camera.main.fieldOfView = newFieldOfView;
        }

        Vector3 cameraPosition = Camera.main.transform.position;
        Quaternion cameraRotation = Camera.main.transform.rotation;

        // Any change in position, rotation or field of view triggers a refresh and records the new
        // state. A still frame clears didMoveSinceLastFrame.
        if (cameraPosition != lastPosition
            || cameraRotation != lastRotation
            || newFieldOfView != lastFieldOfView)
        {
            UpdateView();
            lastFieldOfView = newFieldOfView;
            lastRotation = cameraRotation;
            lastPosition = cameraPosition;
        }
        else
        {
            didMoveSinceLastFrame = false;
        }
    }


    /// <summary>
    /// Menu buttons also call this after a filter change, so visibility is recomputed even when the
    /// camera has not moved.
    /// </summary>
    public void UpdateView()
    {
        didMoveSinceLastFrame = true;
        CreateTerrain.Instance.lineVisibilityChecker.cameraDidMoveSinceLastUpdate = true;
        CreateTerrain.Instance.markerManager.UpdateAllVisibilityCheckers();
    }

    public static void FlyToPoint(Vector3 exactPoint, float finalDistance = 100)
    {
        stopZoomToPoint();

        // Targets closer than 100 use half of finalDistance as the offset passed to
        // downHillPointFrom, and others use 50. The point is then raised by 0.3 of finalDistance
        // or by 30.
        float startDistance = 50;
        if (finalDistance < 100)
        {
            startDistance = finalDistance / 2;
        }

        Vector3 startPoint = CreateTerrain.Instance.downHillPointFrom(exactPoint, startDistance);

        flyingFromPoint = Camera.main.transform.position;
        flyingToPoint = startPoint;
        if (finalDistance < 100)
        {
            flyingToPoint.y += finalDistance * 0.3f;
        }
        else
        {
            flyingToPoint.y += 30;
        }

        float distanceBetweenPoints = Vector3.Distance(flyingToPoint, flyingFromPoint);
        // If the camera is too far, the goal slides toward it so it ends finalDistance from the
        // raised point; for example, 400 away with finalDistance 100 gives t 0.25. If the camera
        // is too near, the goal is pushed out toward the camera, with any downward component
        // flipped upward and halved before normalising.
        if (distanceBetweenPoints > finalDistance)
        {
            float t = (finalDistance / distanceBetweenPoints);
            flyingToPoint = Vector3.Lerp(flyingToPoint, flyingFromPoint, t);
        }
        else
        {
            Vector3 newDirection = (flyingFromPoint - flyingToPoint);
            if (newDirection.y < 0)
            {
                newDirection = new Vector3(newDirection.x, -(newDirection.y / 2), newDirection.z);
            }
            newDirection.Normalize();
            flyingToPoint = (flyingToPoint + (newDirection * finalDistance));
        }

        flyingFromRotation = Camera.main.transform.rotation;
        // The end rotation looks at the exact target, not at the raised point.
        flyingToRotation = Quaternion.LookRotation(exactPoint - flyingToPoint);

        zoomCoroutine = Instance.StartCoroutine(FlyToPointCoroutine());
    }

    static IEnumerator FlyToPointCoroutine()
    {
        float elapsedTime = 0;
        while (elapsedTime <= flyDuration)
        {
            float t = elapsedTime / flyDuration;
            // Vector3.Slerp treats the points as vectors from the world origin, so the path arcs.
            // Clamping elapsedTime to flyDuration gives one final pass at t = 1 before the break.
            Camera.main.transform.position = Vector3.Slerp(flyingFromPoint, flyingToPoint, mrSmooth(t));
            Camera.main.transform.rotation = Quaternion.Slerp(flyingFromRotation, flyingToRotation, mrSmooth(t));
            if (elapsedTime == flyDuration)
                break;
            elapsedTime += Time.deltaTime;
            if (elapsedTime > flyDuration)
                elapsedTime = flyDuration;
            yield return null;
        }
        // A flight that ends normally also goes through stopZoomToPoint, so labels refresh after
        // every flight.
        stopZoomToPoint();
    }

    /// <summary>
    /// Does nothing when no flight is running. A new FlyToPoint cancels an unfinished flight here.
    /// </summary>
    private static void stopZoomToPoint()
    {
        if (zoomCoroutine != null)
        {
            Instance.StopCoroutine(zoomCoroutine);
            zoomCoroutine = null;
            CreateTerrain.Instance.markerManager.UpdateLabels();
        }
    }

    static float mrSmooth(float t)
    {
        // 6t^5 - 15t^4 + 10t^3 maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope and curvature
        // at both ends.
        return t * t * t * (t * (6f * t - 15f) + 10);
    }

    // Keeps didMoveSinceLastFrame set for the given number of seconds so the view keeps refreshing
    public void UpdateUI(float seconds)
    {
        StartCoroutine(UpdateUICoroutine(seconds));
    }

    IEnumerator UpdateUICoroutine(float seconds)
    {
        float timeCheck = 0;
        while (timeCheck < seconds)
        {
            didMoveSinceLastFrame = true;
            // Unscaled time keeps the countdown running while Time.timeScale is 0.
            timeCheck += Time.unscaledDeltaTime;
            yield return null;
        }
    }
}
