/*
 * Builds in code the object tree a Unity scene would hold, from the command-line settings in
 * PlayerSettings. Build first sets engine and service statics, then adds components to an inactive
 * Scene object and sets their serialized fields through reflection. It also builds the view
 * prefabs and AR templates under an inactive Prefabs root. Fill walks a component's fields and
 * gives every unassigned serialized one a new child, part or prefab, using the tables above it for
 * names, extra components, parents and visibility. The Scene object is activated only after every
 * field is set, so no component wakes up to find an empty reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Azure.SpatialAnchors.Unity;
using QuanoNix.Aux;
using QuanoNix.Service;
using QuanoNix.UI;
using QuanoNix.UI.Legacy;
using QuanoNix.Util;
using SceneTrackingPlayer;
using SceneTrackingPlayer.UI.Components;
using SceneTrackingPlayer.UI.ViewControllers;
using ZenlatorPlayer.UI.ViewControllers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SpatialTracking;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityEngine.XR.ARFoundation;
using Zenlator.MobileSDK;
using Zenlator.MobileSDK.ARManager;
using Zenlator.MobileSDK.Tools;
using Zenlator.SDK.I18N;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel;
using Zenlator.WhiteLabel.UI;
using Zenlator.WhiteLabel.UI.Components;
using Zenlator.WhiteLabel.UI.ViewControllers;

namespace Player
{
    /// <summary>What the player starts with: the settings its command line gives.</summary>
    public class PlayerSettings
    {
        /// <summary>
        /// Build trims trailing slashes from this before handing it to the REST service.
        /// </summary>
        public string Host = "http://127.0.0.1:8085";
        public string Token;
        /// <summary>
        /// Build creates this directory if it is missing, and the engine's persistent data path
        /// points to it.
        /// </summary>
        public string DataDir = Path.Combine(Path.GetTempPath(), "zenlator-player");
        public bool UsesHome = true;
        public string BackgroundUrl;
        public string WebSiteUrl = "https://example.com/";
        public bool SupportsAR = true;
    }

    /// <summary>
    /// Builds in code what the app's scene holds: the scene objects with their inspector values, the
    /// canvas with its navigation controller, and the view prefabs the UI manager makes views from.
    /// </summary>
    public static class PlayerScene
    {
        /// <summary>
        /// DeclaredOnly returns only the fields a type declares itself, so Fill walks each base
        /// type in turn, and Set reaches only fields declared on the target's exact runtime type.
        /// </summary>
        private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>The views and their controllers, by their ids in Views.</summary>
        private static readonly (int Id, string Name, Type Controller)[] ViewTable =
        {
            (Views.Loading, "Loading", typeof(LoadingViewController)),
            (Views.Home, "Home", typeof(HomeViewController)),
            (Views.About, "About", typeof(AboutViewController)),
            (Views.Contextual, "Contextual", typeof(ContextualViewController)),
            (Views.ModeSelection, "ModeSelection", typeof(ModeSelectionController)),
            (Views.Projects, "Projects", typeof(ProjectsViewController)),
            (Views.Visor, "Visor", typeof(VisorViewController)),
            (Views.Selection, "Selection", typeof(SelectionViewController)),
            (Views.Transform, "Transform", typeof(TransformViewController)),
            (Views.Watermark, "Watermark", typeof(WatermarkViewController)),
            (Views.Scenes, "Scenes", typeof(ScenesViewController)),
            (Views.SpacesVisor, "SpacesVisor", typeof(SpacesVisorViewController)),
            (Views.RouteSelection, "RouteSelection", typeof(RouteSelectionViewController)),
            (Views.NavigationEnd, "NavigationEnd", typeof(NavigationEndViewController)),
        };

        /// <summary>Views whose root is a button: the backdrop that closes them.</summary>
        private static readonly int[] BackdropViews = { Views.Contextual, Views.Selection, Views.RouteSelection };

        /// <summary>Components a part needs beside the one its field names, by field.</summary>
        private static readonly Dictionary<string, Type[]> PartExtras = new Dictionary<string, Type[]>
        {
            ["_detectionButton"] = new[] { typeof(Button) },
            ["_panel"] = new[] { typeof(ScrollRect) },
            ["_detectionAnim"] = new[] { typeof(CanvasGroup) },
            ["_header"] = new[] { typeof(LayoutElement) },
            ["_relocalizedText"] = new[] { typeof(Text) },
        };

        /// <summary>Parts that stand inside another part of their view, by field: the visor's controls, the help's button.</summary>
        private static readonly Dictionary<string, string> PartParents = new Dictionary<string, string>
        {
            ["_detectionButton"] = "_controlsParent",
            ["_contextualButton"] = "_controlsParent",
            ["_backButton"] = "_controlsParent",
            ["_hideHudButton"] = "_controlsParent",
            ["_screenshotButton"] = "_controlsParent",
            ["_gotItOverlayButton"] = "_helpOverlay",
        };

        /// <summary>The views' inspector values that are not parts: the transform screen's floating lift.</summary>
        private static readonly (Type Controller, string Field, object Value)[] ViewValues =
        {
            (typeof(TransformViewController), "_startFloating", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))),
            (typeof(TransformViewController), "_startFloatingDuration", 0.3f),
            (typeof(TransformViewController), "_stopFloating", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f))),
            (typeof(TransformViewController), "_stopFloatingDuration", 0.3f),
            (typeof(TransformViewController), "_floatingHeight", 0.1f),
        };

        /// <summary>Parts hidden until their view shows them.</summary>
        private static readonly string[] HiddenParts = { "_helpOverlay", "_navigationBar" };

        /// <summary>Builds the scene and wakes it; its Start messages run with the first frame.</summary>
        public static NavigationController Build(PlayerSettings settings)
        {
            // These statics are set before any component exists, so they are already in place when
            // the components added below first read them.
            EngineHost.PersistentDataPath = settings.DataDir;
            Directory.CreateDirectory(settings.DataDir);
            ARSession.Supported = settings.SupportsAR;
            SystemInfo.supportsGyroscope = true;
            AndroidJavaClass.Answers["android.os.Build$VERSION.SDK_INT"] = 29;
            ZenlatorRestService.Instance = new SceneTrackingRestServiceImpl
            {
                Api = SceneTrackingRestServiceImpl.Environment.Custom,
                CustomHost = settings.Host.TrimEnd('/')
            };

            // This root is kept inactive, so every template built under it stays inactive in the
            // hierarchy and only copies made from it come alive.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);

            // The Scene object stays inactive while components are added and fields are set, and
            // it is activated only at the end of Build.
            var scene = new GameObject("Scene");
            scene.SetActive(false);
            scene.AddComponent<Scheduler>();
            scene.AddComponent<EventSystem>();
            scene.AddComponent<Device>();
            var config = scene.AddComponent<GlobalConfig>();
            Set(config, "_companyName", "Sample Company");
            Set(config, "_companyLogo", new Texture2D(244, 70));
            Set(config, "_bgScreen", new Texture2D(108, 192));
            Set(config, "_aboutImage", new Texture2D(108, 192));
            Set(config, "_webSiteUrl", settings.WebSiteUrl);
            Set(config, "_bgUrl", settings.BackgroundUrl);
            Set(config, "_usesHome", settings.UsesHome);
            Set(config, "_usesRoutes", true);
            var auth = scene.AddComponent<ZenlatorAuthManager>();
            // Without a token the auth manager's field keeps whatever value the component starts
            // with.
            if (settings.Token != null)
            {
                Set(auth, "_token", settings.Token);
            }
            scene.AddComponent<ZenlatorLicenseManager>();
            // The strings file is read from the executable's base directory; if it is missing,
            // File.ReadAllText throws before the scene is ever activated.
            var strings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "I18N", "en.json");
            Set(scene.AddComponent<ZenlatorI18N>(), "_strings", new TextAsset(File.ReadAllText(strings)));

            // The canvas is a separate root, not a child of Scene, and its navigation controller
            // exists before the UI manager is given it.
            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            var navigation = canvas.AddComponent<NavigationController>();

            var ui = scene.AddComponent<ZenlatorUIManager>();
            Set(ui, "_defaultNavigationController", navigation);
            // Every row of ViewTable becomes a prefab now, each with its own controller; ids
            // listed in BackdropViews get a Button on the view's root.
            Set(ui, "_views", ViewTable.Select(v => new ZenlatorUIManager.ViewPrefab
            {
                Id = v.Id,
                Prefab = BuildView(v.Name, v.Controller, BackdropViews.Contains(v.Id), prefabs.transform)
            }).ToArray());
            BuildAR(scene, prefabs.transform);
            scene.AddComponent<MainController>();
            scene.SetActive(true);
            return navigation;
        }

        /// <summary>
        /// The AR scene objects: ARManager with its native and legacy rigs, crosshair and point cloud
        /// particles; the light the estimation drives; the managers the visor finds; the asset loader
        /// with its element prefabs, each a quad that shows and takes touches where it has a surface.
        /// </summary>
        private static void BuildAR(GameObject scene, Transform prefabs)
        {
            // The AR Foundation rig template: the session components on the root and an ARCamera
            // child carrying the camera pose driver.
            var arFoundation = NewObject("ARFoundation", prefabs, typeof(ARSession), typeof(ARSessionOrigin), typeof(ARInputManager),
                typeof(ARRaycastManager), typeof(ARPlaneManager), typeof(ARAnchorManager), typeof(ARPointCloudManager));
            NewObject("ARCamera", arFoundation.transform, typeof(Camera), typeof(ARCameraManager), typeof(TrackedPoseDriver));
            // The legacy rig template has a WebCamFeeder on its root and a plain Camera as its
            // child.
            var legacy = NewObject("ARLegacy", prefabs, typeof(WebCamFeeder));
            NewObject("ARCamera", legacy.transform, typeof(Camera));
            var crosshair = NewObject("Crosshair", prefabs, typeof(ARCrosshair));
            Fill(crosshair.GetComponent<ARCrosshair>(), prefabs);
            var ar = scene.AddComponent<ARManager>();
            Set(ar, "_arFoundationPrefab", arFoundation);
            Set(ar, "_arLegacyPrefab", legacy);
            Set(ar, "_crosshairPrefab", crosshair);
            Set(ar, "_staticPointCloudParticles", NewObject("StaticPointCloud", prefabs, typeof(ParticleSystem), typeof(StaticPointCloudDrawer)));
            scene.AddComponent<Light>();
            scene.AddComponent<LightEstimation>();
            scene.AddComponent<ZenlatorTouchManager>();
            // Fill gives the route service its arrow, node and destination prefabs from the
            // Prefabs table below.
            Fill(scene.AddComponent<ZenlatorRouteService>(), prefabs);
            scene.AddComponent<ZenlatorSpawnPointManager>();

            // A unit square centered on the origin in the XY plane, made of two triangles; a
            // single mesh instance is shared by every surface and collider below.
            var quad = new Mesh
            {
                vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f) },
                triangles = new[] { 0, 2, 1, 0, 3, 2 }
            };
            // The picture takes touches through the quad's collider. Its two shadow children get a
            // renderer only, because Surface adds no filter or collider when the mesh is null.
            var picture = Surface(NewObject("Picture", prefabs, typeof(ZenlatorDefault2DElement)), quad);
            Set(picture.GetComponent<ZenlatorDefault2DElement>(), "_planeRenderer", picture.GetComponent<MeshRenderer>());
            Set(picture.GetComponent<ZenlatorDefault2DElement>(), "_frontShadowRenderer", Surface(NewObject("FrontShadow", picture.transform), null).GetComponent<MeshRenderer>());
            Set(picture.GetComponent<ZenlatorDefault2DElement>(), "_backShadowRenderer", Surface(NewObject("BackShadow", picture.transform), null).GetComponent<MeshRenderer>());
            var video = NewObject("Video", prefabs, typeof(ZenlatorVideoContainer));
            Surface(NewObject("Player", video.transform, typeof(VideoPlayer), typeof(AudioSource)), quad);
            // One list instance goes into all three fields, so hiding, showing on pause and
            // showing on init all act on the same PlayIcon object.
            var playIcon = new List<GameObject> { NewObject("PlayIcon", video.transform) };
            Set(video.GetComponent<ZenlatorVideoContainer>(), "_hideOnPlay", playIcon);
            Set(video.GetComponent<ZenlatorVideoContainer>(), "_showOnPause", playIcon);
            Set(video.GetComponent<ZenlatorVideoContainer>(), "_showOnInit", playIcon);
            var label = Surface(NewObject("Label", prefabs, typeof(ZenlatorLabel)), quad);
            Fill(label.GetComponent<ZenlatorLabel>(), prefabs);
            var loader = scene.AddComponent<ZenlatorAssetLoader>();
            Set(loader, "_default2DElement", picture);
            // The 3D element template is a bare object with no components.
            Set(loader, "_default3DElement", NewObject("Model", prefabs));
            Set(loader, "_defaultVideoElement", video);
            Set(loader, "_defaultAudioElement", Surface(NewObject("Audio", prefabs, typeof(ZenlatorAudioContainer), typeof(AudioSource)), quad));
            Set(loader, "_defaultLabelElement", label);
        }

        /// <summary>A renderer with its own material and, given a mesh, the mesh and a collider on it.</summary>
        private static GameObject Surface(GameObject go, Mesh mesh)
        {
            // Each call makes a new Material, so surfaces never share one.
            go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
            if (mesh != null)
            {
                // The filter and the collider share the mesh, so what is drawn is also what a
                // raycast hits.
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshCollider>().sharedMesh = mesh;
            }
            return go;
        }

        private static GameObject NewObject(string name, Transform parent, params Type[] components)
        {
            var go = new GameObject(name);
            // With worldPositionStays false, the child keeps its default local position, rotation
            // and scale under the new parent.
            go.transform.SetParent(parent, false);
            foreach (var component in components)
            {
                go.AddComponent(component);
            }
            return go;
        }

        /// <summary>
        /// Order matters here: the CanvasGroup and an optional backdrop Button go on the root
        /// before the controller, and the ViewValues are set before Fill. DeviceScreen lists a root
        /// button of the top view with no caption.
        /// </summary>
        private static GameObject BuildView(string name, Type controller, bool backdrop, Transform prefabs)
        {
            var view = NewChild(name, prefabs);
            view.AddComponent<CanvasGroup>();
            if (backdrop)
            {
                view.AddComponent<Button>();
            }
            var component = view.AddComponent(controller);
            foreach (var value in ViewValues.Where(v => v.Controller == controller))
            {
                Set(component, value.Field, value.Value);
            }
            Fill(component, prefabs);
            return view;
        }

        /// <summary>
        /// Gives each unassigned serialized field of the component a child holding what the field
        /// asks for; a field named ...Prefab gets a prefab of its own.
        /// </summary>
        private static void Fill(Component component, Transform prefabs)
        {
            // The walk goes up from the runtime type and stops at the first type from the engine's
            // own assembly, so fields the engine's base classes declare are never filled.
            for (var t = component.GetType(); t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            {
                foreach (var field in t.GetFields(Fields))
                {
                    // Because && binds tighter than ||, a field is skipped either when it is
                    // non-public without SerializeField, or when it already holds a
                    // UnityEngine.Object, such as one set by Set earlier.
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)
                        || field.GetValue(component) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    // The parent field is looked up on the same declaring type. If it is missing,
                    // not a GameObject, or not filled yet when this field comes up, the part goes
                    // on the component itself.
                    var parent = PartParents.TryGetValue(field.Name, out var parentField)
                        ? ((t.GetField(parentField, Fields)?.GetValue(component) as GameObject)?.transform ?? component.transform)
                        : component.transform;
                    // The name test comes first, so a GameObject field such as _arrowPrefab gets a
                    // prefab under the Prefabs root, not a child of the view.
                    if (field.Name.EndsWith("Prefab"))
                    {
                        field.SetValue(component, BuildPrefab(field.Name, prefabs));
                    }
                    else if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, PartObject(field.Name, parent));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        field.SetValue(component, NewPart(field.Name, field.FieldType, parent, prefabs));
                    }
                }
            }
        }

        /// <summary>The child a field's part lives on, with the components it needs beside the part's own, hidden if the view hides it.</summary>
        private static GameObject PartObject(string field, Transform parent)
        {
            // Extras come from PartExtras; for example, a GameObject field named _panel gets a
            // ScrollRect beside its RectTransform.
            var go = NewChild(field, parent, PartExtras.TryGetValue(field, out var extras) ? extras : new Type[0]);
            // Parts in HiddenParts start inactive; every other part starts active.
            go.SetActive(!HiddenParts.Contains(field));
            return go;
        }

        private static Component NewPart(string name, Type type, Transform parent, Transform prefabs)
        {
            var go = PartObject(name, parent);
            // NewChild has already added a RectTransform, so a RectTransform field reuses it
            // instead of adding a second one.
            var part = type == typeof(RectTransform) ? go.GetComponent<RectTransform>() : go.AddComponent(type);
            // Components from outside the engine assembly are filled recursively, so their own
            // serialized fields get parts too.
            if (type.Assembly != typeof(GameObject).Assembly)
            {
                Fill(part, prefabs);
            }
            else if (part is Image)
            {
                go.AddComponent<LayoutElement>();
                go.AddComponent<AspectRatioFitter>();
            }
            else if (part is Text)
            {
                // A text part is given a 600 by 60 size.
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 60);
            }
            else if (part is ScrollRect scroll)
            {
                // A scroll rect gets a Content child to hold what it scrolls.
                scroll.content = NewChild("Content", go.transform).GetComponent<RectTransform>();
            }
            return part;
        }

        /// <summary>The prefabs that hold components, by field: the name and the components, the project's own filled in.</summary>
        private static readonly Dictionary<string, (string Name, Type[] Components)> Prefabs = new Dictionary<string, (string, Type[])>
        {
            // Both card fields use ProjectCard. _buttonPrefab and _optionButtonPrefab build the
            // same OptionButton shape, and _nodePrefab carries a RouteArrow.
            ["_projectCardPrefab"] = ("ProjectCard", new[] { typeof(Button), typeof(ProjectCard) }),
            ["_sceneCardPrefab"] = ("SceneCard", new[] { typeof(Button), typeof(ProjectCard) }),
            ["_buttonPrefab"] = ("OptionButton", new[] { typeof(Button), typeof(Image), typeof(OptionButton) }),
            ["_optionButtonPrefab"] = ("OptionButton", new[] { typeof(Button), typeof(Image), typeof(OptionButton) }),
            ["_spatialAnchorsPrefab"] = ("SpatialAnchors", new[] { typeof(SpatialAnchorManager) }),
            ["_arrowPrefab"] = ("RouteArrow", new[] { typeof(RouteArrow) }),
            ["_nodePrefab"] = ("RouteNode", new[] { typeof(RouteArrow) }),
            ["_destinationPrefab"] = ("Destination", new[] { typeof(DestinationNode) }),
        };

        /// <summary>The prefabs the views and scene objects instantiate: cards, option rows, route marks, separator lines.</summary>
        private static GameObject BuildPrefab(string field, Transform prefabs)
        {
            // A field not in the table gets an empty RectTransform object named after it:
            // _linePrefab gives "line", because the leading underscores and every "Prefab" are
            // removed.
            if (!Prefabs.TryGetValue(field, out var prefab))
            {
                return NewChild(field.TrimStart('_').Replace("Prefab", ""), prefabs);
            }
            // Every call builds a new object, so two fields naming the same entry get separate
            // prefabs with the same name.
            var go = NewChild(prefab.Name, prefabs);
            foreach (var type in prefab.Components)
            {
                var component = go.AddComponent(type);
                // Only the project's own components are filled; engine components such as Button
                // and Image are added as they are.
                if (type.Assembly != typeof(GameObject).Assembly)
                {
                    Fill(component, prefabs);
                }
            }
            return go;
        }

        private static GameObject NewChild(string name, Transform parent, params Type[] components)
        {
            // The RectTransform is added first, so it exists before any of the listed components.
            return NewObject(name, parent, components.Prepend(typeof(RectTransform)).ToArray());
        }

        private static void Set(object target, string field, object value)
        {
            // The field must be declared on the target's own runtime type; otherwise GetField
            // returns null and the SetValue call throws.
            target.GetType().GetField(field, Fields).SetValue(target, value);
        }
    }
}
