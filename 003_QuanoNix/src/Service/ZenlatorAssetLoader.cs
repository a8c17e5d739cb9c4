/*
 * Builds a target's scene from its list of elements. Each element that has a file asset, other
 * than audio or video, is downloaded first. Every element is then turned into a GameObject. Once
 * all elements have reported, the objects are parented, positioned and faded, and reflections are
 * set up. The public singleton holds the prefabs, the shader option, the crypto mode and the asset
 * folder, and hands the work to a private implementation object that reads them back through
 * Instance. Per-element work runs as coroutines on the singleton, and the loading delegate hears
 * requested, then downloaded, then loaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuanoNix.Aux;
using UnityGLTF;
using UnityGLTF.Loader;
using UnityEngine;
using UnityEngine.UI;
using QuanoNix.Model;
using QuanoNix.Service.GLTF;
using QuanoNix.UI;
using QuanoNix.UI.Components;
using QuanoNix.UI.Legacy;
using QuanoNix.Util;

namespace QuanoNix.Service
{
	/// <summary>
	/// Singleton MonoBehaviour whose Awake must have run before any load, because the
	/// implementation reads AssetDir, the prefabs and the shader name through Instance.
	/// </summary>
	public class ZenlatorAssetLoader : SingletonBehaviour<ZenlatorAssetLoader>
	{
	    /// <summary>
	    /// Decides the asset file name passed to GetAppFileName and, for 3D models, whether the
	    /// GLTF loader goes through RijndaelLoader.
	    /// </summary>
	    public enum CryptoMode
	    {
	        None,
	        Encrypted
	    }


	    /// <summary>
	    /// Prefabs cloned by LoadElement per element type; the 3D one is used only for elements
	    /// without an asset, since models with an asset come from the GLTF loader.
	    /// </summary>
	    [SerializeField] private GameObject _default2DElement;
	    [SerializeField] private GameObject _default3DElement;
	    [SerializeField] private GameObject _defaultVideoElement;
	    [SerializeField] private GameObject _defaultAudioElement;
	    [SerializeField] private GameObject _defaultLabelElement;
	    
	    /// <summary>
	    /// When non-empty, this shader name is written into the GLTF loading options of every 3D
	    /// model; empty or null keeps the loader's default.
	    /// </summary>
	    [Header("GLTF Loading Options")]
        [SerializeField] private string _customShaderName;
        
        /// <summary>
        /// Read each time LoadElement runs rather than cached, so a change affects every element
        /// whose LoadElement starts afterwards.
        /// </summary>
        public CryptoMode Security { get; set; }
	    public string AssetDir { get; private set; }

	    protected override void Awake()
	    {
	        base.Awake();
	        // Files are then found at AssetDir, a folder named by the asset oid, and the app file
	        // name, as combined in LoadElement.
	        AssetDir = Application.persistentDataPath + "/assets";
	    }

	    /// <summary>
	    /// The new object is named after the target oid, and BuildHierarchy relies on that name to
	    /// find the top-level elements.
	    /// </summary>
	    public void LoadTarget(Target target, Transform parent, ITargetLoadingDelegate loadingDelegate)
	    {
	        _implementation.LoadTarget(target, parent, loadingDelegate);
	    }

	    [Obsolete]
	    public Texture2D DownloadImageAsTexture(string filename, string assetOid, string token = null)
	    {
	        return ZenlatorAssetDownloader.Instance.DownloadImageAsTexture(filename, assetOid, token);
	    }

	    public System.Threading.Tasks.Task<Texture2D> DownloadImageAsTextureTask(string assetOid)
	    {
	        return ZenlatorAssetDownloader.Instance.DownloadImageAsTextureTask(assetOid);
	    }
	    
	    public void DownloadImageAsTexture(string assetOid, Action<Texture> onDownloaded)
	    {
	        ZenlatorAssetDownloader.Instance.DownloadImageAsTexture(assetOid, onDownloaded);
	    }
	    

	    /// <summary>
	    /// Created together with the singleton; it keeps no state between targets, because each
	    /// LoadTargetElements call builds its own counters and hierarchy map.
	    /// </summary>
	    private readonly ZenlatorAssetLoaderImplementation _implementation = 
            new ZenlatorAssetLoaderImplementation();
	    private class ZenlatorAssetLoaderImplementation
	    {
	        /// <summary>
	        /// Groups loaded element objects by the oid of their intended parent until every
	        /// element is in, so placement can run top-down whatever order the loads finish in.
	        /// </summary>
	        private class HierarchyData
	        {
	            public class HierarchyElement
	            {
	                public HierarchyElement(Element element, GameObject elementObject)
	                {
	                    Element = element;
	                    ElementObject = elementObject;
	                }

	                public Element Element { get; private set; }
	                public GameObject ElementObject { get; private set; }
	            }

	            readonly Dictionary<string, List<HierarchyElement>> _hierarchyData;

	            public HierarchyData()
	            {
	                _hierarchyData = new Dictionary<string, List<HierarchyElement>>();
	            }

	            /// <summary>
	            /// Appends, so two elements naming the same parent both stay; the list for an oid
	            /// is created on first use.
	            /// </summary>
	            public void SetParent(string oid, HierarchyElement element)
	            {
	                if (!_hierarchyData.ContainsKey(oid))
	                    _hierarchyData.Add(oid, new List<HierarchyElement>());

	                _hierarchyData[oid].Add(element);
	            }

	            /// <summary>
	            /// Returns a new empty list for an unknown oid without storing it, which ends the
	            /// recursion in BuildHierarchy at leaf elements.
	            /// </summary>
	            public List<HierarchyElement> GetChildren(string oid)
	            {	                
	                List<HierarchyElement> retVal;
	                return _hierarchyData.TryGetValue(oid, out retVal) ?
	                    retVal : 
	                    new List<HierarchyElement>();
	            }
	        }

	        private string AssetDir => 
                ZenlatorAssetLoader.Instance.AssetDir;

	        public void LoadTarget(Target target, Transform parent, ITargetLoadingDelegate loadingDelegate)
	        {
	            GameObject targetObject = new GameObject(target.Oid);
	            targetObject.transform.SetParent(parent, false);
	            LoadTargetElements(target, targetObject, loadingDelegate);        
	        }

            /// <summary>
            /// Renderers are gathered before the probe is added. If the target has a cubemap, they
            /// all share one custom reflection probe built from it; otherwise reflection probes are
            /// switched off for them.
            /// </summary>
            private void LoadReflections(Target target, GameObject targetObject)
            {
                var renderers = targetObject.GetComponentsInChildren<Renderer>();
                
                // check if the target model has cubemap info
                if (target.Cubemap != null)
                {
                    Debug.Log ("Cubemap set, loading reflections!");
                    // load cubemap texture and preprocess it
                    var cubemapTexture = ZenlatorAssetDownloader.Instance.DownloadImageAsTexture(
                        target.Cubemap.Filename,
                        target.Cubemap.Oid);
                    
                    // The downloaded image is turned into a cubemap first, and only afterwards is
                    // the source texture destroyed.
                    var loader = new CubemapLoader();
                    var cubemap = loader.CreateCubemap(cubemapTexture);
                    
                    // free the texture
                    Texture2D.DestroyImmediate(cubemapTexture);
                    
                    // add and setup reflection probe for this target
                    var reflectionProbe = targetObject.AddComponent<ReflectionProbe>();
                    reflectionProbe.mode = UnityEngine.Rendering.ReflectionProbeMode.Custom;
                    reflectionProbe.customBakedTexture = cubemap;
                    // Box of 5 by 5 by 5 units around the target object.
                    reflectionProbe.size = new Vector3(5, 5, 5);
                    
                    // configure target renderers to use this reflection probe
                    foreach (var renderer in renderers)
                    {
                        renderer.reflectionProbeUsage = UnityEngine.Rendering.ReflectionProbeUsage.Simple;
                        // Anchoring each renderer at the target transform makes every one of them
                        // sample the probe added to that same object.
                        renderer.probeAnchor = targetObject.transform;
                        renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    }
                    Debug.Log (string.Format("Reflections set for {0} renderers", renderers.Length));
                }
                else
                {
                    Debug.Log ("No reflections available for this target");
                    foreach (var renderer in renderers)
                    {
                        renderer.reflectionProbeUsage =
                            UnityEngine.Rendering.ReflectionProbeUsage.Off;
                    }
                }
            }
	        
	        /// <summary>
	        /// Each element is queued to run at the end of the frame. The closures share
	        /// elementsDownloaded, elementsLoaded and hierarchy, and whichever element loads last
	        /// builds the hierarchy, sets reflections and notifies the delegate. Example: with 3
	        /// elements, the third increment of elementsLoaded (3 == 3) runs BuildHierarchy once.
	        /// </summary>
	        private void LoadTargetElements(Target target, GameObject targetObject, ITargetLoadingDelegate loadingDelegate)
	        {
	            int elementsDownloaded = 0, elementsLoaded = 0;
	            HierarchyData hierarchy = new HierarchyData();

	            foreach (Element e in target.Elements)
	            {
	                Element capturedElement = e;
                    ZenlatorAssetLoader.Instance.StartCoroutine(Post(() =>
                    {
                        //download element 
                        if (capturedElement.Asset != null && capturedElement.Asset.Filename != null &&
                            capturedElement.Asset.Type != AssetType.Audio && capturedElement.Asset.Type != AssetType.Video)
                        {
                            // LoadElement starts only from this callback, after the downloader
                            // reports back for this asset.
                            ZenlatorAssetDownloader.Instance.DownloadAsset(capturedElement.Asset, "0", target.Oid, () =>
                            {
                                if (++elementsDownloaded == target.Elements.Length)
                                    loadingDelegate.OnElementsDownloaded(target, targetObject);

                                // Elements without a ParentOid are registered under the target
                                // oid, the name LoadTarget gave targetObject, so BuildHierarchy
                                // places them directly under it.
                                ZenlatorAssetLoader.Instance.StartCoroutine(LoadElement(capturedElement, "0", target.Oid, elementObject =>
                                {
                                    //Placement
                                    hierarchy.SetParent(capturedElement.ParentOid ?? target.Oid, new HierarchyData.HierarchyElement(capturedElement, elementObject));
                                    if (++elementsLoaded == target.Elements.Length)
                                    {
                                        // Placement starts at the target object with full opacity
                                        // 1.
                                        BuildHierarchy(hierarchy, targetObject, 1f);
                                        LoadReflections(target, targetObject);
                                        loadingDelegate.OnElementsLoaded(target, targetObject);
                                    }
                                }));
                            });
                        }
                        else
                        {
                            if (++elementsDownloaded == target.Elements.Length)
                                loadingDelegate.OnElementsDownloaded(target, targetObject);

                            ZenlatorAssetLoader.Instance.StartCoroutine(LoadElement(capturedElement, "0", target.Oid, elementObject =>
                            {
                                //Placement
                                hierarchy.SetParent(capturedElement.ParentOid ?? target.Oid, new HierarchyData.HierarchyElement(capturedElement, elementObject));
                                
                                if (++elementsLoaded == target.Elements.Length)
                                {
                                    BuildHierarchy(hierarchy, targetObject, 1f);
                                    LoadReflections(target, targetObject);
                                    loadingDelegate.OnElementsLoaded(target, targetObject);
                                }
                            }));
                        }
                    }));
                }

                // Runs before any queued element work, since each element first waits for the end
                // of the frame.
                loadingDelegate.OnElementsRequested(target, targetObject);
                
                // With no elements, no callback would ever fire, so both notifications are sent
                // here directly; hierarchy and reflections are not built in this case.
                if (target.Elements.Length == 0)
                {
                    loadingDelegate.OnElementsDownloaded(target, targetObject);
                    loadingDelegate.OnElementsLoaded(target, targetObject);
                }
            }

	        /// <summary>
	        /// Walks the tree depth-first from the target object, looking up children by the
	        /// parent's current name and multiplying opacity down each level.
	        /// </summary>
	        private void BuildHierarchy(HierarchyData hierarchy, GameObject parentObject, float parentAccumOpacity)
	        {
	            if (parentObject == null) return;
	            foreach (HierarchyData.HierarchyElement hierarchyElement in hierarchy.GetChildren(parentObject.name))
	            {
	                float accumOpacity = PlaceGameObjectElement(hierarchyElement.Element, hierarchyElement.ElementObject, parentObject, parentAccumOpacity);
	                BuildHierarchy(hierarchy, hierarchyElement.ElementObject, accumOpacity);
	            }
	        }

	        /// <summary>
	        /// Parents the object and applies the element's local position, Euler rotation, scale,
	        /// name and enabled state, then returns the combined opacity for its children. Example:
	        /// opacity 0.5 under a parent at 0.8 gives 0.4.
	        /// </summary>
	        private float PlaceGameObjectElement(Element element, GameObject elementObject, GameObject parentObject, float parentAccumOpacity)
	        {
	            if (elementObject != null)
	            {
	                Transform elementTransform = elementObject.transform;
	                elementTransform.parent = parentObject.transform;
	                elementTransform.localPosition = element.Position;
	                elementTransform.localRotation = Quaternion.Euler(element.Rotation);
	                elementTransform.localScale = element.Scale;
	                // The rename must come before BuildHierarchy recurses, because the recursion
	                // finds this element's children by the element oid.
	                elementObject.name = element.Oid;
	                elementObject.SetActive(element.Enabled);

	                float accumOpacity = element.Opacity * parentAccumOpacity;
	                ApplyOpacity(elementObject, accumOpacity);
	                return accumOpacity;
	            }
	            // A null element object returns 0, so its registered children are never placed,
	            // since a null ElementObject has no name to look up.
	            return 0;
	        }

	        /// <summary>
	        /// Does nothing at full opacity or above. Otherwise it fades the first match among a
	        /// Renderer, a RoundRectGraphic and a Text on the object, then repeats with the same
	        /// opacity for every transform child. That pass covers the nested parts of a model;
	        /// element children are parented later and get their own pass from BuildHierarchy.
	        /// </summary>
	        private void ApplyOpacity(GameObject obj, float opacity)
	        {
	            if (opacity < 1f)
	            {
	                bool applied = false;

	                if (!applied) // 3D objects and billboards
	                {
	                    Renderer render = obj.GetComponent<Renderer>();
	                    if (render != null)
	                    {
	                        // Reading material gives this renderer its own material instance,
	                        // switched to fade blending. Alpha is then multiplied, so an alpha of
	                        // 1 at opacity 0.25 becomes 0.25.
	                        render.material.ChangeRenderMode(ShaderUtils.BlendMode.Fade);
	                        Color color = render.material.color;
	                        color.a *= opacity;
	                        render.material.color = color;

	                        // The per-renderer material instance is destroyed when the object is,
	                        // through the lifecycle callback.
	                        obj.AddComponent<LifeCycleCallbacks>().LifeCycleSubscriptor += (ev) =>
	                        {
	                            if (ev == LifeCycleCallbacks.Event.OnDestroy)
	                                Destroy(render.material);
	                            return false;
	                        };
	                        applied = true;
	                    }
	                }

	                if (!applied) // 2D Images
	                {
	                    RoundRectGraphic graphic = obj.GetComponent<RoundRectGraphic>();
	                    if (graphic != null)
	                    {
	                        Color color = graphic.color;
	                        color.a *= opacity;
	                        graphic.color = color;
	                        applied = true;
	                    }
	                }

	                if (!applied) // 2D Texts
	                {
	                    Text text = obj.GetComponent<Text>();
	                    if (text != null)
	                    {
	                        Color color = text.color;
	                        // For text, the alpha is set to the opacity itself rather than
	                        // multiplied.
	                        color.a = opacity;
	                        text.color = color;
	                        applied = true;
	                    }
	                }

	                foreach (Transform childTransform in obj.transform)
	                    ApplyOpacity(childTransform.gameObject, opacity);
	            }
	        }

	        /// <summary>
	        /// Turns one element into a GameObject and hands it to onElementLoaded; the object is
	        /// null for type and asset combinations not handled below. Objects from prefabs start
	        /// inactive until PlaceGameObjectElement applies Enabled. A 3D model with an asset
	        /// leaves through yield break, so its callback comes only from the GLTF loader.
	        /// </summary>
	        private IEnumerator LoadElement(
                Element element, 
                string containerType,
                string containerOid,
                Action<GameObject> onElementLoaded)
	        {
	            GameObject elementObject = null;
	            if (element.Asset != null)
	            {
	                // path to the asset, file may be encrypted
	                // encryption method is defined globally
	                
	                bool encrypted =
                        ZenlatorAssetLoader.Instance.Security == CryptoMode.Encrypted;
	                    
	                // One folder per asset oid under AssetDir, holding a file whose name depends
	                // on the crypto mode.
	                string path = Path.Combine(
                        AssetDir,
                        element.Asset.Oid,
                        element.Asset.GetAppFileName(encrypted));

                    // Choose how to load depending on element type
                    if (element.Type == ElementType.Object2D)
                    {
                        // A picture whose download failed has no file and keeps the blank texture.
                        var bytes = File.Exists(path) ? File.ReadAllBytes(path) : null;

                        // Placeholder size; LoadImage replaces both the size and the contents when
                        // bytes are present.
                        Texture2D texture2d = new Texture2D(2, 2);
                        if (bytes != null) texture2d.LoadImage(bytes);
                        elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._default2DElement);
                        elementObject.SetActive(false);
                        elementObject.GetComponent<ZenlatorDefault2DElement>().Image = texture2d;
                    }
                    else if (element.Type == ElementType.Object3D)
                    {
                        // options for loading the gltf
                        var options = new GLTFLoadingOptions(
                            false,
                            true,
                            1000,
                            GLTFSceneImporter.ColliderType.Mesh,
                            null);
                        
                        // override main shader if needed
                        if (!string.IsNullOrEmpty(ZenlatorAssetLoader.Instance._customShaderName))
                        {
                            options.CustomShaderName = ZenlatorAssetLoader.Instance._customShaderName;
                        }
                        
                        // load element with appropriate loader (decryption or not)
                        if (ZenlatorAssetLoader.Instance.Security == CryptoMode.Encrypted)
                        {
                            // The yield waits for the loader's coroutine. Its callback keeps
                            // skinned meshes updating off screen and turns off animation autoplay
                            // before handing the model on.
                            yield return ZenlatorGLTFLoader.Instance.LoadGLTF<RijndaelLoader>(
                                path, options, 
                                gameObject =>
                                {
                                    UpdateWhenOffscreen(gameObject);
	                                SetAutoPlayAnimations(gameObject, false);
	                                onElementLoaded(gameObject);
                                });
                        }
                        else
                        {
                            yield return ZenlatorGLTFLoader.Instance.LoadGLTF(
                                path, options, 
                                gameObject =>
                                {
                                    UpdateWhenOffscreen(gameObject);
	                                SetAutoPlayAnimations(gameObject, false);
	                                onElementLoaded(gameObject);
                                });
                        }
                        yield break;
                    }
                    else if (element.Type == ElementType.Audio)
                    {
                        // Audio and video objects are initialised from the asset by their
                        // containers, as LoadTargetElements never downloaded these.
                        elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._defaultAudioElement);
                        elementObject.SetActive(false);
                        elementObject.GetComponentInChildren<ZenlatorAudioContainer>(true).
                            Init(element.Asset, containerType, containerOid, element.Autoplay, element.Positional, element.Loop);
                    }
                    else if (element.Type == ElementType.Video)
                    {
                        elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._defaultVideoElement);
                        elementObject.SetActive(false);
                        
                        // 0.- Init player with configuration
                        elementObject.GetComponentInChildren<ZenlatorVideoContainer>(true).
                            Init(element.Asset, containerType, containerOid, element.Autoplay, element.Positional, element.Loop);
                    }
	            }
	            else
	            {
	                // Without an asset, 2D and 3D elements use the bare prefabs, a label copies
	                // its type, text and colours, and a group is an empty object that other
	                // elements can hang under.
	                if (element.Type == ElementType.Object2D)
	                {
	                    elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._default2DElement);
	                    elementObject.SetActive(false);
	                }
	                else if (element.Type == ElementType.Object3D)
	                {
	                    elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._default3DElement);
	                    elementObject.SetActive(false);
	                }
	                else if (element.Type == ElementType.Label)
	                {
	                    elementObject = GameObject.Instantiate(ZenlatorAssetLoader.Instance._defaultLabelElement);
	                    elementObject.SetActive(false);
	                    ZenlatorLabel label = elementObject.GetComponent<ZenlatorLabel>();
	                    label.Type = element.Label.Type;
	                    label.Text = element.Label.Text;
	                    label.BackgroundColor = element.Label.BackgroundColor;
	                    label.ForegroundColor = element.Label.ForegroundColor;
	                }
	                else if (element.Type == ElementType.Group)
	                {
	                    elementObject = new GameObject();
	                    elementObject.SetActive(false);
	                }
	            }
	            
	            onElementLoaded.Invoke(elementObject);
	        }

	        /// <summary>
	        /// Only an Animation component on the root object is changed.
	        /// </summary>
	        private void SetAutoPlayAnimations(GameObject obj, bool autoPlay)
	        {
	            if (obj == null) return;
	            Animation anim = obj.GetComponent<Animation>();
	            if (anim != null)
	                anim.playAutomatically = autoPlay;
	        }
	        
	        /// <summary>
	        /// Makes skinned meshes recompute their bounds even while not visible.
	        /// </summary>
	        private void UpdateWhenOffscreen(GameObject obj)
	        {
	            // A model that failed to load comes as null and is placed as nothing.
	            if (obj == null) return;
	            var meshRenderers = obj.GetComponentsInChildren<SkinnedMeshRenderer>();
	            foreach (var meshRenderer in meshRenderers)
	            {
	                meshRenderer.updateWhenOffscreen = true;
	            }
	        }

	        /// <summary>
	        /// Delays the action until the end of the current frame, running it as a coroutine on
	        /// the singleton.
	        /// </summary>
	        private IEnumerator Post(System.Action onEndOfFrame)
	        {
	            yield return new WaitForEndOfFrame();
	            onEndOfFrame.Invoke();
	        }
	    }
	}
}
