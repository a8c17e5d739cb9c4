/*
 * Runs an AR session that places a loaded scene where its cloud anchors are found. On entering,
 * the target id from Init is fetched through the REST service, the scene loader builds it and
 * reports back through OnTargetSceneEvent, and the scene stays hidden while a SpatialAnchorManager
 * from a prefab watches for the space's anchor ids. The first anchor located fixes the scene's
 * pose, shows it and enables reset and, when configured, routes, which hand over to the
 * NavigationBar. ResetScene tears the session down and reloads the same target; OnPopped tears it
 * down and re-shows the other views. Load failures and a target without elements show a toast and
 * pop back past this view.
 */
using DG.Tweening;
using Microsoft.Azure.SpatialAnchors;
using Microsoft.Azure.SpatialAnchors.Unity;
using ZenlatorPlayer.UI.ViewControllers;
using QuanoNix;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;
using Zenlator.MobileSDK.ARManager;
using Zenlator.SDK.I18N;
using Zenlator.SDK.UI;
using Zenlator.SDK.Util;
using Zenlator.SDK.Util.ToastPlugin;
using Zenlator.WhiteLabel;
using Zenlator.WhiteLabel.UI.ViewControllers;
using SceneTrackingPlayer.UI.Components;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.ViewControllers
{
    public class SpacesVisorViewController : UIViewController, IZenlatorSceneLoaderDelegate
    {
        /// <summary>
        /// Instantiated whenever no anchor session exists; it must carry the SpatialAnchorManager
        /// that InitializeSpatialAnchors reads from it.
        /// </summary>
        [SerializeField]
        private GameObject _spatialAnchorsPrefab;
        [SerializeField]
        private ScannerBar _scanner;
        [SerializeField]
        private Button _backButton;
        [SerializeField]
        private Button _resetButton;
        [SerializeField]
        private Button _routeButton;
        [SerializeField]
        private CanvasGroup _relocalizedText;
        [SerializeField]
        private NavigationBar _navigationBar;
        [SerializeField]
        private Text _messageText;

        /// <summary>
        /// Null means no anchor session exists, so InitializeSpatialAnchors builds one; ResetScene
        /// and OnPopped destroy it.
        /// </summary>
        private GameObject _spatialAnchorsInstance;

        private SpacesSceneLoader _sceneLoader;
        /// <summary>
        /// Full target from the REST service, kept across resets; its Space.Anchors give both the
        /// anchor ids to search for and each anchor's stored pose in the scene.
        /// </summary>
        private Target _spaceTarget;
        private string _targetOid;
        /// <summary>
        /// Parent created on the first relocation that holds the scene object; while it exists,
        /// later located anchors do not move the scene.
        /// </summary>
        private GameObject _spacesAnchor;
        private GameObject _spaceTargetObject;

        private SpatialAnchorManager _cloudManager;
        /// <summary>
        /// Null until an anchor has placed the scene, so it marks whether a located anchor is the
        /// first one.
        /// </summary>
        private CloudSpatialAnchor _referenceAnchor;
        private AnchorLocateCriteria _anchorLocateCriteria;


        /// <summary>
        /// A new watcher replaces and stops the previous one, so only one searches at a time.
        /// </summary>
        private CloudSpatialAnchorWatcher _currentWatcher;


        private bool _allowsBack;
        

        /// <summary>
        /// Handlers run at the end of every OnEntersForeground with its newView flag;
        /// OnTargetSceneEvent adds one here to start anchors after the loading view is popped.
        /// </summary>
        private EventSubscriptor<bool> _onEnterCallbacks { get; set; } = new EventSubscriptor<bool>();

        /// <summary>
        /// Must be called before the view enters the foreground, since OnFeaturesAvailable and
        /// ResetScene use the id and loader set here.
        /// </summary>
        public void Init(string targetOid, bool allowsBack)
        {
            _targetOid = targetOid;
            _allowsBack = allowsBack;

            _sceneLoader = new SpacesSceneLoader();
            _sceneLoader.SetDelegate(this);
        }

        public override void OnBack()
        {
            // When back is not allowed the request is ignored, and InitializeUI also hides the
            // back button.
            if (_allowsBack) base.OnBack();
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            if (newView)
            {
                // The screen stays awake while scanning; OnPopped restores the system setting.
                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                //Register reset action
                ZenlatorActionHandler.Instance.RegisterActionCallback(ActionType.Reset, OnResetAction);

                //Initialize UI
                InitializeUI();

                //Hide rest of views
                foreach (var vc in NavigationController.GetViewControllers())
                {
                    if (vc != this)
                    {
                        // Other views are hidden for the AR session and made active again in
                        // OnPopped.
                        vc.View.SetActive(false);
                    }
                }

                //Clear Loading view
                var loadingView = ZenlatorUIManager.Instance.CreateView(UIViewType.LOADING);
                loadingView.GetComponent<LoadingViewController>().OnCancel = () => false;
                NavigationController.PushView(loadingView);

                //Initialize ARManager with required features
                if (ARManager.Instance.Booted)
                {
                    // A booted ARManager is reused with its current features; otherwise the
                    // features arrive when Boot calls back.
                    OnFeaturesAvailable(ARManager.Instance.Features);
                }
                else
                {
                    ARManager.Instance.Boot(OnFeaturesAvailable);
                }
            }

            _onEnterCallbacks.Invoke(newView);
        }

        private void OnFeaturesAvailable(ARMode features)
        {
            //Load scene
            RetrieveFullTarget(_targetOid, target =>
            {
                // The target is stored before loading starts, as ConfigureCriteria and
                // RelocateSpacePosition read its anchors later.
                _spaceTarget = target;
                _sceneLoader.LoadTargetInScene(_targetOid);
            });
        }

        public override void OnPopped()
        {
            base.OnPopped();
            ZenlatorActionHandler.Instance.UnregisterActionCallback(ActionType.Reset, OnResetAction);
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            //Destroy session elements
            if (_spacesAnchor != null)
            {
                // Destroying this parent also removes the scene object, which
                // RelocateSpacePosition placed under it.
                DestroyImmediate(_spacesAnchor);
                _spacesAnchor = null;
            }

            if (_spatialAnchorsInstance != null)
            {
                DestroyImmediate(_spatialAnchorsInstance);
                _spatialAnchorsInstance = null;
            }


            ZenlatorSceneLoader.ClearTargets(true);
            ARManager.Instance.Stop();

            //Reset the other views
            foreach (var vc in NavigationController.GetViewControllers())
            {
                if (vc != this)
                {
                    vc.View.SetActive(true);
                }
            }
        }

        #region Reset Action method

        private void OnResetAction(QuanoNix.Model.Action action, GameObject target = null, GameObject element = null)
        {
            ResetScene();
        }

        #endregion

        #region Initialization

        private void InitializeUI()
        {
            // Called on each entry as a new view; the reset and route buttons stay hidden until
            // the first anchor is located.
            _backButton.onClick.AddListener(OnBack);
            _backButton.gameObject.SetActive(_allowsBack);
            _resetButton.onClick.AddListener(ResetScene);
            _resetButton.gameObject.SetActive(false);
            _routeButton.onClick.AddListener(ShowRoutes);
            _routeButton.gameObject.SetActive(false);
            _relocalizedText.alpha = 0;
        }

        #region Navigation Management Methods

        private void ShowRoutes()
        {
            var v = ZenlatorUIManager.Instance.CreateView(UIViewType.ROUTE_SELECT);
            var routeController = v.GetComponent<RouteSelectionViewController>();
            routeController.Init(_spaceTarget);
            routeController.OnDestinationSelected += node =>
            {
                // The route is built on the placed scene object, and arrival comes back to
                // OnDestinationReached.
                _navigationBar.Open(_spaceTargetObject, _spaceTarget, node, OnDestinationReached);
            };
            NavigationController.PushView(v);
        }

        #endregion

        #endregion

        #region Logic Methods

        /// <summary>
        /// Returns the view to its state before any anchor was found and reloads the same target,
        /// which runs OnTargetSceneEvent again; unless a loading view is on top, anchors restart at
        /// once there. The stored _spaceTarget is not fetched again.
        /// </summary>
        private void ResetScene()
        {
            //Destroy session elements
            if (_spacesAnchor != null)
            {
                DestroyImmediate(_spacesAnchor);
                _spacesAnchor = null;
            }

            if (_spatialAnchorsInstance != null)
            {
                DestroyImmediate(_spatialAnchorsInstance);
                _spatialAnchorsInstance = null;
            }

            _resetButton.gameObject.SetActive(false);
            // With the instance destroyed above and the manager cleared here,
            // InitializeSpatialAnchors builds a fresh manager; a null _referenceAnchor makes the
            // next located anchor count as first.
            _cloudManager = null;
            _referenceAnchor = null;
            _routeButton.gameObject.SetActive(false);
            // A running route ends as the bar's cancel button ends it, before its target goes.
            if (ZenlatorRouteService.Instance.IsOnRoute)
            {
                _navigationBar.Close();
            }
            ZenlatorSceneLoader.ClearTargets(false);
            _spaceTargetObject = null;

            // OnTargetSceneEvent starts surface mode again once the scene has reloaded.
            ARManager.Instance.ResetSession();
            ARManager.Instance.Stop();
            
            // Stops a running fade so it cannot bring the text back after alpha is set to 0.
            _relocalizedText.DOKill();
            _relocalizedText.alpha = 0;

            _sceneLoader.LoadTargetInScene(_targetOid);
        }

        private void RetrieveFullTarget(string oid, Action<Target> onDone)
        {
            SceneTrackingRestService.Instance.GetTarget(oid, (target, error) =>
            {
                // On success the continuation runs; on failure nothing is loaded and the view
                // leaves.
                if (error == null)
                {
                    onDone(target);
                }
                else
                {
                    // A 403 error code gets its own message; any other error gets the generic
                    // scene-loading one.
                    ToastHelper.ShowToast(
                        error.Code == 403
                            ? ZenlatorI18N.Instance.Get("ERROR_SPACES_UNAVAILABLE")
                            : ZenlatorI18N.Instance.Get("ERROR_LOADING_SCENE"), true);
                    //Pop all views till VISOR
                    NavigationController.PopViewControllersWhile(vc => vc != this);
                    // After every controller above this one is popped, this one is popped too.
                    NavigationController.PopViewController();
                }
            });
        }

        public void OnLoadError(RestError error)
        {
            // Each message of the error goes on its own line of the toast.
            ToastHelper.ShowToast(string.Join("\n", error.Messages), true);
            //Pop all views till VISOR
            NavigationController.PopViewControllersWhile(vc => vc != this);
            NavigationController.PopViewController();
        }

        public void OnTargetSceneEvent(Target target, GameObject targetGameObject, SceneLoaderEvent ev)
        {
            // Only the SceneLoaded event is handled; other loader events are ignored.
            if (ev == SceneLoaderEvent.SceneLoaded)
            {
                if (target.Elements == null || target.Elements.Length == 0)
                {
                    ToastHelper.ShowToast(ZenlatorI18N.Instance["NO_ELEMENTS_AVAILABLE"], true);
                    //Pop all views till VISOR
                    NavigationController.PopViewControllersWhile(vc => vc != this);
                    NavigationController.PopViewController();
                    return;
                }

                _spaceTargetObject = targetGameObject;
                // The scene stays hidden until the first located anchor gives it a pose.
                _spaceTargetObject.SetActive(false);

                ARManager.Instance.StartSurfaceMode(null, null, ARMode.ARFoundation);
                ARManager.Instance.Crosshair.Visible = false;

                //Make ready spatial anchors after entering visor if we are coming from Loading Scene
                if (this.NavigationController.GetTopViewController().GetType() == typeof(LoadingViewController))
                {
                    // Anchors wait until the loading view is gone: popping it brings this view
                    // back to the foreground with newView false, where this handler starts them.
                    _onEnterCallbacks += newView =>
                    {
                        if (!newView)
                        {
                            StartCoroutine(InitializeSpatialAnchors());
                            return true;
                        }

                        return false;
                    };
                    NavigationController.PopViewController();
                }
                else
                {
                    // Without a loading view on top, as after ResetScene, anchors start at once.
                    StartCoroutine(InitializeSpatialAnchors());
                }
            }
        }

        private IEnumerator InitializeSpatialAnchors()
        {
            // The manager, its event handlers and the search criteria are set up once per
            // instance, so the handlers are not added twice.
            if (_spatialAnchorsInstance == null)
            {
                _scanner.enabled = true;

                _spatialAnchorsInstance = Instantiate(_spatialAnchorsPrefab);

                _cloudManager = _spatialAnchorsInstance.GetComponent<SpatialAnchorManager>();

                // A session is created only if the new manager does not already have one.
                if (_cloudManager.Session == null)
                {
                    // Waits one frame so the new manager's own initialisation runs before a session
                    // is created.
                    yield return null;
                    yield return _cloudManager.CreateSessionAsync().AsCoroutine();
                }

                _cloudManager.SessionUpdated += CloudManager_SessionUpdated;
                _cloudManager.AnchorLocated += CloudManager_OnAnchorLocated;
                _cloudManager.LocateAnchorsCompleted += CloudManager_OnLocateAnchorsCompleted;
                _cloudManager.LogDebug += CloudManager_OnLogDebug;
                _cloudManager.Error += CloudManager_OnSessionError;

                ConfigureCriteria();

            }

            // Runs on every call, so an existing session is reused and only started if it is not
            // running.
            if (!_cloudManager.IsSessionStarted)
            {
                yield return _cloudManager.StartSessionAsync().AsCoroutine();
            }

            // Any earlier watcher is stopped so only the new one searches with the current
            // criteria.
            if (_currentWatcher != null)
            {
                _currentWatcher.Stop();
                _currentWatcher = null;
            }

            _currentWatcher = _cloudManager.Session.CreateWatcher(_anchorLocateCriteria);
        }

        private void ConfigureCriteria()
        {
            // BypassCache makes the service look the anchors up instead of using locally cached
            // results; the search covers every anchor id of the space, and whichever is located
            // first places the scene.
            _anchorLocateCriteria = new AnchorLocateCriteria
            {
                BypassCache = true,
                RequestedCategories = AnchorDataCategory.Spatial,
                Identifiers = _spaceTarget.Space.Anchors.Select(element => element.AnchorId).ToArray()
            };
        }

        private void CloudManager_OnAnchorLocated(object sender, AnchorLocatedEventArgs args)
        {
            // Results other than Located are ignored.
            if (args.Status == LocateAnchorStatus.Located)
            {
                //Invoke UI things on Main thread
                UnityDispatcher.InvokeOnAppThread(() =>
                {
                    // Read before RelocateSpacePosition, which sets _referenceAnchor.
                    var firstLocate = _referenceAnchor == null;

                    //Relocate target on cloud anchor attached position
                    RelocateSpacePosition(args.Anchor, _spaceTargetObject);

                    if (firstLocate)
                    {
                        // The route button appears only when routes are enabled in GlobalConfig.
                        _routeButton.gameObject.SetActive(GlobalConfig.Instance.UsesRoutes);
                        _scanner.enabled = false;
                        _resetButton.gameObject.SetActive(true);
                        _spaceTargetObject.SetActive(true);

                        //Fire OnSceneLoad events on elements first load (only triggers visibility change transitions)
                        TriggerElementsOnLoadedEvents(_spaceTarget, _spaceTargetObject);

                        //Show relocalized text and animate
                        _relocalizedText.transform.GetComponent<Text>().text = ZenlatorI18N.Instance["SCENE_RELOCALIZED"];
                        _relocalizedText.DOKill();
                        // Fades in over 0.25 s, holds 2 s, fades out over 0.25 s; DOKill above
                        // cuts any earlier fade of the same text.
                        _relocalizedText.DOFade(1f, 0.25f).OnComplete(() =>
                        {
                            _relocalizedText.DOFade(0f, 0.25f).SetDelay(2f);
                        });
                    }
                });
            }
        }

        private void OnDestinationReached(TargetRouteNode destination)
        {
            //Show reached destination text and animate
            _relocalizedText.transform.GetComponent<Text>().text = string.Format(ZenlatorI18N.Instance["REACHED_DESTINATION_TEXT"], destination.DisplayName);
            _relocalizedText.DOKill();
            _relocalizedText.DOFade(1f, 0.25f).OnComplete(() =>
            {
                _relocalizedText.DOFade(0f, 0.25f).SetDelay(2f);
            });

            // After the arrival message, the navigation end screen is pushed with the
            // destination's name.
            var endView = ZenlatorUIManager.Instance.CreateView(UIViewType.NAVIGATION_END);
            endView.GetComponent<NavigationEndViewController>().Init(destination.DisplayName, null);
            NavigationController.PushView(endView);
        }

        private void TriggerElementsOnLoadedEvents(Target target, GameObject targetObj)
        {
            // One trigger runs every OnSceneLoad event of the target; with none nothing fires.
            if (target?.Events?.Any(ev => ev.Type == QuanoNix.Model.EventType.OnSceneLoad) == true)
                ZenlatorEventManager.Instance.TriggerEvent(targetObj, null, QuanoNix.Model.EventType.OnSceneLoad);
        }
        private void CloudManager_OnLocateAnchorsCompleted(object sender, LocateAnchorsCompletedEventArgs args)
        {
        }

        private void CloudManager_SessionUpdated(object sender, SessionUpdatedEventArgs args)
        {
            
        }

        private void CloudManager_OnSessionError(object sender, SessionErrorEventArgs args)
        {
            //Invoke UI things on Main thread
            UnityDispatcher.InvokeOnAppThread(() =>
            {
                // The session's error message fills the localized template.
                ToastHelper.ShowToast(
                    string.Format(ZenlatorI18N.Instance.Get("SESSION_ERROR_TEXT"), args.ErrorMessage), true);
            });
        }

        private void CloudManager_OnLogDebug(object sender, OnLogDebugEventArgs args)
        {
            //Invoke UI things on Main thread
            UnityDispatcher.InvokeOnAppThread(() =>
            {
                Debug.Log(args.Message);
            });
        }


        //Move spaces object based on cloud anchor attached position (should be used only when space anchor is located)
        private void RelocateSpacePosition(CloudSpatialAnchor referenceAnchor, GameObject targetGameObject)
        {
           
            // Solves for the scene pose that puts the anchor's stored scene-space pose at its
            // tracked world pose: root = tracked × stored⁻¹. Example without rotation: stored at
            // (2,0,0) and tracked at (5,0,1) give the scene root at (3,0,1). Scale is fixed at
            // one.
            var tracked = referenceAnchor.GetPose();

            // The located id is matched to the space's anchor record; the criteria only ask for
            // these ids.
            var spaceAnchor = _spaceTarget.Space.Anchors.First(item => item.AnchorId == referenceAnchor.Identifier);

            var saMatrix = Matrix4x4.TRS(spaceAnchor.Position, Quaternion.Euler(spaceAnchor.Rotation), Vector3.one);
            var vmMatrix = saMatrix.inverse;

            var trackedMatrix = Matrix4x4.TRS(tracked.position, tracked.rotation, Vector3.one);

            var trackedPoseMatrix = trackedMatrix * vmMatrix;

            // Only the first located anchor places the scene; once the parent exists the method
            // returns, so later anchors leave the pose unchanged.
            if (_spacesAnchor == null)
            {
                _spacesAnchor = new GameObject("spacesAnchor_" + referenceAnchor.Identifier);
                // The parent takes the scene object's place in the hierarchy, and the scene object
                // moves under it keeping its local values.
                _spacesAnchor.transform.SetParent(targetGameObject.transform.parent, false);

                targetGameObject.transform.SetParent(_spacesAnchor.transform, false);
            }
            else
            {
                return;
            }

            _spacesAnchor.ApplyCloudAnchor(referenceAnchor);

            // Sets the scene object's world pose from the solved matrix.
            targetGameObject.transform.SetPositionAndRotation(
                trackedPoseMatrix.ExtractPosition(),
                trackedPoseMatrix.ExtractRotation()
                );

            // Set last, after the scene has been placed, so the next located anchor is no longer
            // treated as first.
            _referenceAnchor = referenceAnchor;
        }

        #endregion
    }
}
