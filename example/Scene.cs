// The editor's part: the project's layers and tags, and scene 0 built in code, as Unity would load it
// from the scene file, its buttons wired to the scripts; with debug, it also holds the developer's debug tools
// (Test, CommandInjector). Art is missing, so textures, materials and sprites are blank named placeholders.
using TouchScript.Gestures;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds scene 0 in code. Register must be called before SceneManager.LoadScene(0), because the
/// engine looks scenes up by build index and logs an error for an index that was never registered.
/// </summary>
public static class MapScene
{
    /// <summary>
    /// Declares the layers and tags the scene uses and registers Build for index 0. With debug
    /// true, every later load of scene 0 also adds the debug scripts.
    /// </summary>
    public static void Register(bool debug = false)
    {
        // DeclareLayers fills user layers from 8 upward in order, so LayerWithHeight becomes layer
        // 8 and DraggableSurface layer 9. The DragHelper's NameToLayer lookup depends on the
        // second name being declared here.
        Engine.DeclareLayers("LayerWithHeight", "DraggableSurface");
        // This has to run before any load, because Build assigns both tags and Unity throws
        // UnityException when a tag that was never declared is set.
        Engine.DeclareTags("Draggable", "DeleteAtStart");
        // This only stores the builder. The lambda keeps the debug flag and runs on each load of
        // index 0, not now.
        Engine.RegisterScene(0, () => Build(debug));
    }

    /// <summary>
    /// When ui is true (the default), the new object gets a RectTransform before anything else, so
    /// its transform is a RectTransform. The camera, DragHelper, Prefabs and Map pass false. With
    /// worldPositionStays false, the object keeps its local values under the parent, and a null
    /// parent leaves it at the root.
    /// </summary>
    static GameObject Make(string name, Transform parent, bool ui = true)
    {
        GameObject go = new GameObject(name);
        if (ui)
        {
            go.AddComponent<RectTransform>();
        }
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        return go;
    }

    /// <summary>
    /// Makes a UI child and returns the added component rather than the object, so callers reach
    /// the object through .gameObject or .rectTransform.
    /// </summary>
    static T Child<T>(string name, Transform parent) where T : Component
    {
        return Make(name, parent).AddComponent<T>();
    }

    /// <summary>
    /// Returns whatever Resources.Load gives for that sprite name, and nothing is checked before it
    /// is stored in a field.
    /// </summary>
    static Sprite Art(string name)
    {
        return Resources.Load<Sprite>(name);
    }

    /// <summary>
    /// Objects are created in the order they are needed: the camera and its gesture controller, the
    /// drag surface, the canvas UI, the inactive prefab holder, the Map scripts and their wiring,
    /// then the prefabs. The engine holds back Awake and OnEnable until Build returns, so every
    /// reference set here is already in place when the scripts wake.
    /// </summary>
    static void Build(bool debug)
    {
        // MainCamera is a built-in tag, so it needs no declaration.
        GameObject cameraObject = Make("Main Camera", null, false);
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>().fieldOfView = 60;
        GameObject controllerObject = Make("CameraController", cameraObject.transform, false);
        controllerObject.tag = "Draggable";
        MyCameraController controller = controllerObject.AddComponent<MyCameraController>();
        // These are five separate ScreenTransformGesture instances on one object, one for each
        // controller field. A reported gesture raises only that instance's Transformed event, so
        // the fields must not share a component.
        controller.ManipulationGesture = controllerObject.AddComponent<ScreenTransformGesture>();
        controller.TwoFingerRotateGesture = controllerObject.AddComponent<ScreenTransformGesture>();
        controller.TwoFingerPanGesture = controllerObject.AddComponent<ScreenTransformGesture>();
        controller.ZoomGesture = controllerObject.AddComponent<ScreenTransformGesture>();
        controller.UpAndDownGesture = controllerObject.AddComponent<ScreenTransformGesture>();
        controller.pressGesture = controllerObject.AddComponent<PressGesture>();
        controller.releaseGesture = controllerObject.AddComponent<ReleaseGesture>();

        // This is a root object on layer 9 with a 10 by 10 box collider of zero height, a flat
        // surface handed to the controller as dragHelper.
        GameObject dragHelper = Make("DragHelper", null, false);
        dragHelper.layer = LayerMask.NameToLayer("DraggableSurface");
        dragHelper.AddComponent<BoxCollider>().size = new Vector3(10, 0, 10);
        controller.dragHelper = dragHelper;

        GameObject canvasObject = Make("Canvas", null);
        Canvas canvas = canvasObject.AddComponent<Canvas>();
        canvas.scaleFactor = 1;
        Transform labels = Make("Labels", canvasObject.transform).transform;
        Transform plates = Make("Plates", canvasObject.transform).transform;
        Text loading = Child<Text>("Loading", canvasObject.transform);
        GameObject friendMenu = Make("FriendMenu", canvasObject.transform);
        friendMenu.transform.position = new Vector3(100, 1700, 0);
        GameObject menuButtons = Make("MenuButtons", canvasObject.transform);
        // MenuButtons starts fully transparent. Menu, its child, gets its RectTransform as
        // rtMenuParent, and the toggle placed at the same position calls Menu.ToggleMenu.
        menuButtons.AddComponent<CanvasGroup>().alpha = 0;
        menuButtons.transform.position = new Vector3(1000, 1800, 0);
        Menu menu = Child<Menu>("Menu", menuButtons.transform);
        menu.rtMenuParent = menuButtons.GetComponent<RectTransform>();
        menu.imgPiste = Art("piste");
        Button menuToggle = Child<Button>("MenuToggle", canvasObject.transform);
        menuToggle.transform.position = menuButtons.transform.position;
        menuToggle.onClick.AddListener(menu.ToggleMenu);
        Child<BackButtonEnable>("Back", canvasObject.transform);
        // The splash carries the second declared tag, DeleteAtStart.
        Make("Splash", canvasObject.transform).tag = "DeleteAtStart";

        // The holder is set inactive before any prefab is made under it. Every prefab is then
        // inactive in the hierarchy, so the load wakes none of their scripts.
        GameObject holder = Make("Prefabs", null, false);
        holder.SetActive(false);
        Transform prefabs = holder.transform;

        // All map scripts sit on one object. With debug, Test and CommandInjector are added beside
        // them.
        GameObject map = Make("Map", null, false);
        CreateTerrain createTerrain = map.AddComponent<CreateTerrain>();
        LineVisibilityChecker lineVisibilityChecker = map.AddComponent<LineVisibilityChecker>();
        AppCommunication comms = map.AddComponent<AppCommunication>();
        LocalizedStringProvider strings = map.AddComponent<LocalizedStringProvider>();
        SlopeAndLiftManager slopeAndLiftManager = map.AddComponent<SlopeAndLiftManager>();
        MarkerManager markers = map.AddComponent<MarkerManager>();
        FriendAndMeUpdater friends = map.AddComponent<FriendAndMeUpdater>();
        if (debug)
        {
            map.AddComponent<Test>();
            map.AddComponent<CommandInjector>();
        }

        // CreateTerrain gets the loading text as a GameObject, the whole canvas transform, each of
        // the other Map scripts, and textures and materials loaded by Resources path.
        createTerrain.loadingText = loading.gameObject;
        createTerrain.canvas = canvasObject.transform;
        createTerrain.markerManager = markers;
        createTerrain.comms = comms;
        createTerrain.stringProvider = strings;
        createTerrain.friendAndMeUpdater = friends;
        createTerrain.slopeAndLiftManager = slopeAndLiftManager;
        createTerrain.lineVisibilityChecker = lineVisibilityChecker;
        createTerrain.lineTexture = Resources.Load<Texture2D>("line");
        createTerrain.dashTexture = Resources.Load<Texture2D>("dash");
        createTerrain.liftLineEnd = Resources.Load<Texture2D>("liftLineEnd");
        createTerrain.terrainMaterial = Resources.Load<Material>("Material/Terrain");
        createTerrain.matTrain = Resources.Load<Material>("Material/Train");
        strings.comms = comms;
        slopeAndLiftManager.terrain = createTerrain;

        // Map labels go under the Labels child, not directly under the canvas.
        markers.canvas = labels;
        markers.terrain = createTerrain;
        markers.dragLiftIcon = Art("drag");
        markers.chairLiftIcon = Art("chair");
        markers.gondolaIcon = Art("gondola");
        markers.zipIcon = Art("zip");
        markers.trainIcon = Art("train");
        // Point-of-interest kinds each take a plain sprite and a highlight sprite, while each lift
        // kind takes a single icon.
        markers.sprPOIHut = Art("hut");
        markers.sprPOIHutHighlight = Art("hutHighlight");
        markers.sprPOIToilet = Art("toilet");
        markers.sprPOIToiletHighlight = Art("toiletHighlight");
        markers.sprPOIParking = Art("parking");
        markers.sprPOIParkingHighlight = Art("parkingHighlight");
        markers.sprPOIOther = Art("other");
        markers.sprPOIOtherHighlight = Art("otherHighlight");
        markers.sprPOIMore = Art("more");
        markers.sprPOIMoreHighlight = Art("moreHighlight");
        markers.sprPOIBus = Art("bus");
        markers.sprPOIBusHighlight = Art("busHighlight");
        markers.sprPOIWebcam = Art("webcam");
        markers.sprPOIWebcamHighlight = Art("webcamHighlight");

        // FriendAndMeUpdater gets Plates as itemCanvas and the canvas itself as the top-level item
        // canvas. Tapping FriendMenu calls its FriendMenuClicked.
        friends.stringProvider = strings;
        friends.friendMenu = friendMenu;
        friendMenu.AddComponent<Button>().onClick.AddListener(friends.FriendMenuClicked);
        friends.itemCanvas = plates;
        friends.topLevelItemCanvasTransform = canvasObject.transform;
        friends.topLevelItemCanvas = canvas;
        friends.terrain = createTerrain;
        friends.comms = comms;
        friends.silhouette = Resources.Load<Texture2D>("silhouette");

        // Each prefab is built under the inactive holder with named children. Only CityLabel,
        // POILabel, POICluster, FriendPlate and MenuButton are handed their parts through fields;
        // the others get named children only.
        GameObject pisteMarker = Make("pisteMarker", prefabs);
        pisteMarker.AddComponent<PisteLabel>();
        Child<Image>("Marker", pisteMarker.transform);
        Child<Text>("Name", pisteMarker.transform);
        markers.pisteMarkerPrefab = pisteMarker;

        GameObject slopeName = Make("slopeName", prefabs);
        slopeName.AddComponent<PisteLabel>();
        Child<Text>("Name", slopeName.transform);
        markers.slopeNamePrefab = slopeName;

        GameObject liftMarker = Make("liftMarker", prefabs);
        liftMarker.AddComponent<VisibilityChecker>();
        Child<Image>("Background", liftMarker.transform);
        Child<Image>("Type", liftMarker.transform);
        Child<Text>("Name", liftMarker.transform);
        markers.liftMarkerPrefab = liftMarker;

        GameObject cityName = Make("cityName", prefabs);
        CityLabel cityLabel = cityName.AddComponent<CityLabel>();
        cityLabel.imgBackingMaskName = Child<Image>("BackingMaskName", cityName.transform);
        cityLabel.txtName = Child<Text>("Name", cityName.transform);
        cityLabel.imgBackingMaskSubName = Child<Image>("BackingMaskSubName", cityName.transform);
        cityLabel.txtSubName = Child<Text>("SubName", cityName.transform);
        // The sub-name backing and text start hidden, so only the main name shows.
        cityLabel.imgBackingMaskSubName.gameObject.SetActive(false);
        cityLabel.txtSubName.gameObject.SetActive(false);
        markers.cityNamePrefab = cityName;

        GameObject mountainName = Make("mountainName", prefabs);
        mountainName.AddComponent<MountainLabel>();
        mountainName.AddComponent<CanvasGroup>();
        Child<Image>("BackingMaskName", mountainName.transform);
        Child<Image>("BackingMaskAltitude", mountainName.transform);
        Child<Image>("Pointer", mountainName.transform);
        Child<Text>("Name", mountainName.transform);
        Child<Text>("Altitude", mountainName.transform);
        markers.mountainNamePrefab = mountainName;

        GameObject poi = Make("POI", prefabs);
        POILabel poiLabel = poi.AddComponent<POILabel>();
        poiLabel.imgPOI = Child<Image>("Icon", poi.transform);
        poiLabel.imgFlashOverlay = Child<Image>("Flash", poi.transform);
        poiLabel.imgFlashOverlay.gameObject.SetActive(false);
        markers.POIPrefab = poi;

        GameObject poiClusterObject = Make("POICluster", prefabs);
        POICluster poiCluster = poiClusterObject.AddComponent<POICluster>();
        poiCluster.border = Child<Image>("Border", poiClusterObject.transform).rectTransform;
        poiCluster.background = Child<Image>("Background", poiClusterObject.transform).rectTransform;
        // Child made this a UI object, so the Button's object already has a RectTransform to
        // fetch.
        poiCluster.button = Child<Button>("Button", poiClusterObject.transform).GetComponent<RectTransform>();
        poiCluster.button.gameObject.AddComponent<ButtonPOICluster>();
        poiCluster.parentPOIs = Make("POIs", poiClusterObject.transform).transform;
        markers.POIClusterPrefab = poiClusterObject;

        GameObject personPlate = Make("personPlate", prefabs);
        personPlate.AddComponent<VisibilityChecker>();
        FriendPlate friendPlate = personPlate.AddComponent<FriendPlate>();
        friendPlate.drawerImage = Child<Image>("Drawer", personPlate.transform);
        friendPlate.friendImage = Child<RawImage>("Picture", personPlate.transform);
        friendPlate.friendName = Child<Text>("Name", personPlate.transform);
        friendPlate.friendLastSeen = Child<Text>("LastSeen", personPlate.transform);
        // The plate's click goes to iWasClicked on the FriendPlate of the same prefab.
        personPlate.AddComponent<Button>().onClick.AddListener(friendPlate.iWasClicked);
        friends.personPlatePrefab = personPlate;

        GameObject myLocationPlate = Make("myLocationPlate", prefabs);
        myLocationPlate.AddComponent<VisibilityChecker>();
        Child<Button>("Button", myLocationPlate.transform);
        Child<Image>("Shadow", myLocationPlate.transform);
        Child<Image>("Ring", myLocationPlate.transform);
        Child<Image>("Border", myLocationPlate.transform);
        Child<RawImage>("Picture", myLocationPlate.transform);
        friends.myLocationPlatePrefab = myLocationPlate;

        GameObject friendButton = Make("friendButton", prefabs);
        friendButton.transform.position = friendMenu.transform.position;
        // The Button is added first, then FriendButton inside the listener argument, so the click
        // reaches that new component. The Image comes after both.
        friendButton.AddComponent<Button>().onClick.AddListener(friendButton.AddComponent<FriendButton>().iWasClicked);
        friendButton.AddComponent<Image>();
        Child<Image>("Shadow", friendButton.transform);
        Child<Image>("Ring", friendButton.transform);
        Child<Image>("Border", friendButton.transform);
        Child<RawImage>("Picture", friendButton.transform);
        friendButton.GetComponent<RectTransform>().sizeDelta = new Vector2(120, 120);
        friends.friendButtonPrefab = friendButton;

        GameObject menuItem = Make("menuItem", prefabs);
        MenuButton menuButton = menuItem.AddComponent<MenuButton>();
        menuButton.imgBlank = Child<Image>("Blank", menuItem.transform);
        menuButton.imgPoi = Child<Image>("Icon", menuItem.transform);
        menuButton.imgCheckmark = Child<Image>("Checkmark", menuItem.transform);
        // Menu receives the item prefab itself; no item is created here.
        menu.preMenuItem = menuItem;
    }
}
