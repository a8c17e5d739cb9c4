using UnityEngine;
using UnityEngine.UI;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI.Components;
using UnityEngine.Events;
using QuanoNix.Util;
using Zenlator.SDK.I18N;
using QuanoNix.Model;
using System.Collections.Generic;
using System;
using Zenlator.WhiteLabel.UI;
using Zenlator.SDK.Util.ToastPlugin;
using Zenlator.MobileSDK.ARManager;
using Zenlator.MobileSDK;
using System.Linq;
using QuanoNix.Service;
using Zenlator.MobileSDK.Extensions;
using DG.Tweening;


#if UNITY_ANDROID && !UNITY_EDITOR
using UnityEngine.Android;
#endif

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class VisorViewController : UIViewController, IDynamicLoadListener
    {
        private const string SurfaceModeText = "Surface";
        private const string MarkerModeText = "Marker";
        private const string QRModeText = "QR Code";

        private readonly Vector2 MessageTextAnimationStartOffset = new Vector2(0f, -30f);
        private readonly Vector2 ContextualMenuPosition = new Vector2(-20f, -60f);

        private readonly Color OpaqueTextColor = Color.white;
        private readonly Color TransparentTextColor = new Color(1f, 1f, 1f, 0f);

        private const float FadeTitleTime = 0.2f;
        private const float ShowTitleTime = 1f;

        private const float UpwardsScanningTime = 3f;
        private const float DownwardsScanningTime = 1.5f;
        private const float MessageTextAnimationTime = 0.5f;

        private const int ResetOption = 0;
        private const int HelpOption = 1;
        private const int AboutOption = 2;

        [SerializeField] private GameObject _controlsParent;

        [SerializeField] private SurfaceDetectionButton _detectionButton;

        [SerializeField] private Button _contextualButton;
        [SerializeField] private Button _backButton;
        [SerializeField] private Button _hideHudButton;
        [SerializeField] private Button _screenshotButton;

        [SerializeField] private GameObject _scanningBar;
        [SerializeField] private Text _messageText;
        [SerializeField] private Text _modeTitle;

        [SerializeField] private GameObject _helpOverlay;
        [SerializeField] private Button _gotItOverlayButton;

        [SerializeField] private GameObject _detectionAnim;
        [SerializeField] private Image _animBg;
        [SerializeField] private RectTransform _phoneImage;
        [SerializeField] private RectTransform _normalTable;
        [SerializeField] private RectTransform _maskedTable;

        private const float PhoneMovementX = 75f;
        private const float PhoneMovementTime = 2.5f;

        private Target[] _targets;
        private string _token;

        private List<Coroutine> _selectionCoroutines;

        private Coroutine _scanningCoroutine;
        private Coroutine _modeTitleCoroutine;
        private List<Coroutine> _messageCoroutines;

        private Vector2 _messagePosition;

        private float _oldMatchWidthOrHeight;

        private DG.Tweening.Sequence _phoneSequence;

        private Coroutine _showDetectionCoroutine;

        private string _projectOtf;
        private Project _project;

        private TargetType _mode;
        private ARMode _arMode;
        private bool _allowsBack;

        public void Init(Project project, Target[] targets, TargetType mode, bool allowsBack)
        {
            if (mode == TargetType.Space)
                throw new System.ArgumentException("Cannot use this view with Spaces mode");

            _project = project;
            _targets = targets.Where(t => t.Type == mode).ToArray();
            _mode = mode;
            _allowsBack = allowsBack;
        }

        public override void OnEntersBackground()
        {
            base.OnEntersBackground();
            ZenlatorTouchManager.Instance.OnLongPress -= OnLongPress;
        }

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            Screen.orientation = ScreenOrientation.AutoRotation;

            _controlsParent.SetActive(true);
            _detectionButton.Cancellable = true;

            ZenlatorTouchManager.Instance.OnLongPress += OnLongPress;

            if (newView)
            {
                var config = GlobalConfig.Instance;

                var bgColor = config.CompanyColor;
                bgColor.a = 0.5f;
                _animBg.color = bgColor;

                //Register a reset action
                ZenlatorActionHandler.Instance.RegisterActionCallback(ActionType.Reset, OnResetAction);

                ZenlatorDynamicLoader.Instance.Init(this);
                ZenlatorDynamicLoader.Instance.Clear();

                var rectTransform = _messageText.GetComponent<RectTransform>();
                _messagePosition = rectTransform.anchoredPosition;

                _selectionCoroutines = new List<Coroutine>();
                _messageCoroutines = new List<Coroutine>();

                //Action Buttons
                _backButton.onClick.AddListener(OnBack);
                _backButton.gameObject.SetActive(_allowsBack);

                _hideHudButton.onClick.AddListener(() =>
                {
                    var watermarkView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Watermark);
                    var watermarkVC = watermarkView.GetComponent<WatermarkViewController>();
                    watermarkVC.Init(false, false);
                    NavigationController.PushView(watermarkView);
                });
                _hideHudButton.gameObject.SetActive(config.UsesWatermark);

                _screenshotButton.onClick.AddListener(() => StartCoroutine(TakeScreenshot()));
                _screenshotButton.gameObject.SetActive(config.UsesTakeScreenshot);

                _detectionButton.Init(
                () =>
                {
                    if (_targets.Length > 1)
                    {
                        var menuView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Selection);
                        var menuVC = menuView.GetComponent<SelectionViewController>();

                        menuVC.Init(_targets);
                        menuVC.OnTargetSelected = (target) =>
                        {
                            _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Crosshair;
                            ZenlatorDynamicLoader.Instance.LoadTarget(target, ARManager.Instance.Crosshair.CreateSpawnPoint());
                        };

                        _detectionButton.Cancellable = false;

                        NavigationController.PushView(menuView);
                    }
                    else
                    {
                        _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Crosshair;
                        ZenlatorDynamicLoader.Instance.LoadTarget(_targets[0], ARManager.Instance.Crosshair.CreateSpawnPoint());
                    }
                });

                _detectionButton.ModeSubscriptor += (mode) =>
                {
                    switch (mode)
                    {
                        case SurfaceDetectionButton.ButtonMode.Elements:

                            ARManager.Instance.Crosshair.Visible = true;

                            if (_detectionButton.PlacingEnabled)
                            {
                                HideDetectEnvironment();
                            }
                            else
                            {
                                if (_showDetectionCoroutine != null)
                                {
                                    StopCoroutine(_showDetectionCoroutine);
                                    _showDetectionCoroutine = null;
                                }

                                _showDetectionCoroutine = StartCoroutine(WaitForTime(1.4f, () =>
                                {
                                    ShowDetectEnvironment();
                                }));
                            }

                            break;
                        case SurfaceDetectionButton.ButtonMode.Crosshair:

                            ARManager.Instance.Crosshair.Visible = false;

                            HideInfoMessages();
                            HideDetectEnvironment();

                            break;
                    }

                    return false;
                };

                _contextualButton.onClick.AddListener(() =>
                {
                    var go = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Contextual);
                    NavigationController.PushView(go);

                    var contextualVC = go.GetComponent<ContextualViewController>();
                    var optionsList = new List<OptionButton.Option>();

                    optionsList.Add(new OptionButton.Option { Text = ZenlatorI18N.Instance.Get("RESET_OPTION"), Tag = ResetOption });

                    if (config.UsesAbout)
                        optionsList.Add(new OptionButton.Option { Text = ZenlatorI18N.Instance.Get("ABOUT_OPTION"), Tag = AboutOption });

                    optionsList.Add(new OptionButton.Option { Text = ZenlatorI18N.Instance.Get("HELP_OPTION"), Tag = HelpOption });

                    contextualVC.Init(optionsList.ToArray(), OnOptionSelected, ContextualMenuPosition);
                });

                _gotItOverlayButton.onClick.AddListener(() =>
                {
                    _helpOverlay.SetActive(false);
                    _controlsParent.SetActive(true);
                });

                var canvasScaler = NavigationController.gameObject.GetComponent<CanvasScaler>();
                _oldMatchWidthOrHeight = canvasScaler.matchWidthOrHeight;
                canvasScaler.matchWidthOrHeight = 0.5f;

                Screen.sleepTimeout = SleepTimeout.NeverSleep;

                foreach (var viewController in NavigationController.GetViewControllers())
                {
                    if (viewController != this)
                        viewController.View.SetActive(false);
                }

                GameObject loadingView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Loading);
                var loadingVC = loadingView.GetComponent<LoadingViewController>();
                loadingVC.OnCancel = () =>
                {
                    return false;
                };
                NavigationController.PushView(loadingView);

                if (ARManager.Instance.Booted)
                    OnFeaturesAvailable(ARManager.Instance.Features);
                else
                    ARManager.Instance.Boot(OnFeaturesAvailable);
            }
        }

        private void OnFeaturesAvailable(ARMode features)
        {
            bool worldTracking = _project.WorldTracking;

            switch (_mode)
            {
                case TargetType.Surface:
                    _arMode = GetSurfaceMode(features);
                    break;
                case TargetType.Marker:
                case TargetType.QR:
                    _arMode = GetMarkerMode(worldTracking, features);
                    break;
            }

            if (_mode == TargetType.Marker && _arMode != ARMode.None)
            {
                var markerMode = ARManager.Instance.Modes[typeof(MarkerMode)] as MarkerMode;
                if (markerMode != null)
                {
                    markerMode.PreconfigureMarkerDetection(_project, _arMode, success =>
                    {
                        if (success)
                        {
                            OnARSystemReady();
                        }
                        else
                        {
                            ToastHelper.ShowToast(ZenlatorI18N.Instance.Get("OTF_ERROR"), false);
                            NavigationController.PopViewController();
                        }
                    });
                }
            }
            else
            {
                OnARSystemReady();
            }
        }

        private void OnARSystemReady()
        {
            NavigationController.PopViewController();
            LoadMode(_mode);
        }

        public override void OnBack()
        {
            if (_allowsBack)
                base.OnBack();
        }

        public override void OnPopped()
        {
            base.OnPopped();

            HideDetectEnvironment();

            ZenlatorActionHandler.Instance.UnregisterActionCallback(ActionType.Reset, OnResetAction);

            var canvasScaler = NavigationController.gameObject.GetComponent<CanvasScaler>();
            canvasScaler.matchWidthOrHeight = _oldMatchWidthOrHeight;

            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            ZenlatorTouchManager.Instance.OnLongPress -= OnLongPress;

            ZenlatorDynamicLoader.Instance.Clear();
            ARManager.Instance.Stop();

            foreach (var viewController in NavigationController.GetViewControllers())
            {
                if (viewController != this)
                    viewController.View.SetActive(true);
            }
        }

        private void OnOptionSelected(OptionButton.Option option)
        {
            switch (option.Tag)
            {
                case ResetOption:
                    ResetScene();
                    break;
                case AboutOption:
                    var aboutView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.About);
                    NavigationController.PushView(aboutView);
                    break;
                case HelpOption:
                    _controlsParent.SetActive(false);
                    _helpOverlay.SetActive(true);
                    break;
            }
        }

        private void OnResetAction(QuanoNix.Model.Action action, GameObject target, GameObject element)
        {
            ResetScene();
        }

        private void LoadMode(TargetType mode)
        {
            var manager = ARManager.Instance;

            manager.Stop();
            ZenlatorDynamicLoader.Instance.Clear(false);

            if (mode == TargetType.Marker)
            {
                _detectionButton.gameObject.SetActive(false);
                HideDetectEnvironment(true);

                SetScanningBarActive(true);

                DisplayTitle(MarkerModeText);
                DisplayInfoMessage(ZenlatorI18N.Instance["SEARCHING_MARKER"]);

                manager.StartMarkerMode(_project, (id, spawnPoint) =>
                {
                    var markerTarget = _targets.FirstOrDefault(t => t.Oid == id);

                    if (markerTarget != null)
                    {
                        spawnPoint.FixTrackingForMarker(markerTarget.Marker, _arMode);
                        ZenlatorDynamicLoader.Instance.LoadTarget(markerTarget, spawnPoint);

                        DisplayInfoMessage(ZenlatorI18N.Instance["MARKER_DETECTED"], 2f);
                        SetScanningBarActive(false);
                    }
                    else
                    {
                        // Unexpected
                        DisplayInfoMessage(ZenlatorI18N.Instance["TARGET_ERROR"], 2f);
                    }

                }, (id) =>
                {
                    Debug.Log("Marker lost!");

                    if (_arMode == ARMode.ImageMarkerTracking)
                    {
                        if (NavigationController.GetTopViewController().GetType() == typeof(TransformViewController))
                        {
                            while (NavigationController.GetTopViewController() != this)
                                NavigationController.PopViewController();
                        }

                        ZenlatorDynamicLoader.Instance.Clear(false);
                        SetScanningBarActive(true);
                    }
                }, _arMode, null);
            }
            else if (mode == TargetType.QR)
            {
                _detectionButton.gameObject.SetActive(false);
                HideDetectEnvironment(true);

                SetScanningBarActive(true);

                DisplayTitle(QRModeText);
                DisplayInfoMessage(ZenlatorI18N.Instance["SEARCHING_QR"]);

                manager.StartQRMode((qr, spawnPoint) =>
                {
                    Debug.Log("QR found!");

                    spawnPoint.gameObject.SetActive(false);

                    ZenlatorRestService.Instance.SearchQR(_project, qr, (oids, error) =>
                    {
                        if (error != null || oids.Length == 0)
                        {
                            DisplayInfoMessage(ZenlatorI18N.Instance["QR_NOT_FOUND"], 2f);
                            SetScanningBarActive(false);
                            return;
                        }

                        ZenlatorSmartRestService.Instance.GetTarget(oids[0], (target, targetError) =>
                        {
                            if (targetError != null || target == null)
                            {
                                DisplayInfoMessage(ZenlatorI18N.Instance["QR_NOT_FOUND"], 2f);
                                SetScanningBarActive(false);
                                return;
                            }

                            spawnPoint.FixTrackingForQR(target.QRScene, _arMode);

                            spawnPoint.gameObject.SetActive(true);
                            ZenlatorDynamicLoader.Instance.LoadTarget(target, spawnPoint);

                            DisplayInfoMessage(ZenlatorI18N.Instance["QR_DETECTED"], 2f);
                            SetScanningBarActive(false);
                        });
                    });
                },
                (id) =>
                {
                    Debug.Log("Marker lost!");

                    if (_arMode == ARMode.ImageMarkerTracking)
                    {
                        if (NavigationController.GetTopViewController().GetType() == typeof(TransformViewController))
                        {
                            while (NavigationController.GetTopViewController() != this)
                                NavigationController.PopViewController();
                        }

                        ZenlatorDynamicLoader.Instance.Clear(false);
                        SetScanningBarActive(true);
                    }
                }, _arMode);
            }
            else
            {
                _detectionButton.PlacingEnabled = false;

                _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Elements;
                _detectionButton.gameObject.SetActive(true);
                _detectionButton.PlacingEnabled = false;

                SetScanningBarActive(false);

                DisplayTitle(SurfaceModeText);
                DisplayInfoMessage(ZenlatorI18N.Instance["SCAN_ENVIRONMENT"]);

                if (_targets.Length > 0)
                {
                    _detectionButton.gameObject.SetActive(true);

                    manager.StartSurfaceMode((info) =>
                    {
                        if (_detectionButton.Mode == SurfaceDetectionButton.ButtonMode.Elements)
                            DisplayInfoMessage(ZenlatorI18N.Instance["SURFACE_DETECTED"]);

                        HideDetectEnvironment();
                        _detectionButton.PlacingEnabled = true;
                    },
                    (info) =>
                    {
                        if (_detectionButton.Mode == SurfaceDetectionButton.ButtonMode.Elements)
                        {
                            DisplayInfoMessage(ZenlatorI18N.Instance["SURFACE_LOST"], 2f);
                            ShowDetectEnvironment();
                        }

                        _detectionButton.PlacingEnabled = false;

                        if (NavigationController.GetTopViewController().GetType() == typeof(SelectionViewController))
                            NavigationController.PopViewController();
                    },
                    _arMode);
                }
            }

            foreach (Coroutine coroutine in _selectionCoroutines)
                StopCoroutine(coroutine);

            _selectionCoroutines.Clear();
        }

        private System.Collections.IEnumerator TintText(Text target, Color initColor, Color endColor, float time, System.Action onEnd)
        {
            float currentTime = 0f;

            target.color = initColor;

            while (currentTime < time)
            {
                currentTime += Time.deltaTime;

                float t = currentTime / time;

                target.color = Color.Lerp(initColor, endColor, t);

                yield return null;
            }

            target.color = endColor;

            onEnd?.Invoke();
        }

        private System.Collections.IEnumerator MoveRectTransform(RectTransform t, Vector2 initPos, Vector2 endPos, float time, System.Action onEnd)
        {
            float currentTime = 0f;

            t.anchoredPosition = initPos;

            while (currentTime < time)
            {
                currentTime += Time.deltaTime;

                float e = currentTime / time;

                t.anchoredPosition = initPos + (endPos - initPos) * e;

                yield return null;
            }

            t.anchoredPosition = endPos;

            onEnd?.Invoke();
        }

        private System.Collections.IEnumerator WaitForTime(float time, System.Action onEnd)
        {
            yield return new WaitForSeconds(time);
            onEnd();
        }

        private void SetScanningBarActive(bool active)
        {
            _scanningBar.SetActive(active);

            if (_scanningCoroutine != null)
                StopCoroutine(_scanningCoroutine);

            if (active)
                _scanningCoroutine = StartCoroutine(ScanningCoroutine());
        }

        private System.Collections.IEnumerator ScanningCoroutine()
        {
            while (true)
            {
                var parentRectTransform = _scanningBar.transform.parent.GetComponent<RectTransform>();

                var rectTransform = _scanningBar.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0f);

                float currentTime = 0f;

                while (currentTime < UpwardsScanningTime)
                {
                    currentTime += Time.deltaTime;

                    float e = currentTime / UpwardsScanningTime;
                    float t = Mathf.SmoothStep(0f, 1f, e);

                    float y = parentRectTransform.rect.height - rectTransform.rect.height;

                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y * t);

                    yield return null;
                }

                float topY = parentRectTransform.rect.height - rectTransform.rect.height;
                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, topY);

                currentTime = 0f;

                while (currentTime < DownwardsScanningTime)
                {
                    currentTime += Time.deltaTime;

                    float e = currentTime / DownwardsScanningTime;

                    float y = parentRectTransform.rect.height - rectTransform.rect.height;

                    rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, y - y * e);

                    yield return null;
                }

                rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, 0f);
            }
        }

        private void DisplayInfoMessage(string text, float time = 0f)
        {
            foreach (Coroutine coroutine in _messageCoroutines)
                StopCoroutine(coroutine);

            _messageCoroutines.Clear();

            _messageText.text = text;
            _messageText.gameObject.SetActive(true);
            _messageCoroutines.Add(StartCoroutine(TintText(_messageText, TransparentTextColor, OpaqueTextColor, MessageTextAnimationTime, null)));

            var rectTransform = _messageText.GetComponent<RectTransform>();

            if (time > 0f)
            {
                _messageCoroutines.Add(StartCoroutine(MoveRectTransform(rectTransform, _messagePosition + MessageTextAnimationStartOffset,
                    _messagePosition, MessageTextAnimationTime, () =>
                    {
                        _messageCoroutines.Add(StartCoroutine(WaitForTime(time, HideInfoMessages)));
                    })));
            }
            else
            {
                _messageCoroutines.Add(StartCoroutine(MoveRectTransform(rectTransform, _messagePosition + MessageTextAnimationStartOffset,
                    _messagePosition, MessageTextAnimationTime, null)));
            }
        }

        private void HideInfoMessages()
        {
            foreach (Coroutine coroutine in _messageCoroutines)
                StopCoroutine(coroutine);

            _messageCoroutines.Clear();
            _messageCoroutines.Add(StartCoroutine(TintText(_messageText, _messageText.color, TransparentTextColor,
                MessageTextAnimationTime, () => _messageText.gameObject.SetActive(false))));
        }

        private void DisplayTitle(string text)
        {
            if (_modeTitleCoroutine != null)
                StopCoroutine(_modeTitleCoroutine);

            _modeTitle.text = text;
            _modeTitle.gameObject.SetActive(true);

            _modeTitleCoroutine = StartCoroutine(TintText(_modeTitle, TransparentTextColor, OpaqueTextColor, FadeTitleTime, () =>
            {
                _modeTitleCoroutine = StartCoroutine(WaitForTime(ShowTitleTime, () =>
                {
                    _modeTitleCoroutine = StartCoroutine(TintText(_modeTitle, OpaqueTextColor, TransparentTextColor, FadeTitleTime, () =>
                    {
                        _modeTitle.gameObject.SetActive(false);
                    }));
                }));
            }));
        }

        private void ResetScene()
        {
            ZenlatorDynamicLoader.Instance.Clear();
            ARManager.Instance.ResetWorldMarkerTracking();

            if (_mode == TargetType.Marker || _mode == TargetType.QR)
                SetScanningBarActive(true);
            else
                _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Elements;
        }

        private bool OnLongPress(Touch touch)
        {
            if (GlobalConfig.Instance.UsesTransform)
            {
                var target = ZenlatorTouchManager.Instance.GetTouchedTargetElement(touch);
                if (target != null)
                {
                    _controlsParent.SetActive(false);
                    _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Crosshair;

                    var transformView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Transform);
                    var transformVC = transformView.GetComponent<TransformViewController>();

                    transformVC.Init(target);

                    NavigationController.PushView(transformView);
                }
            }

            return false;
        }

        public void OnTargetAssetsStartDownloading(Target target)
        {
            DisplayInfoMessage(string.Format(ZenlatorI18N.Instance["DOWNLOADING_ASSETS"], target.Name));
        }

        public void OnTargetAssetsDownloaded(Target target)
        {
        }

        public void OnTargetAssetsStartLoading(Target target)
        {
            DisplayInfoMessage(string.Format(ZenlatorI18N.Instance["LOADING_ASSETS"], target.Name));
        }

        public void OnTargetAssetsLoaded(Target target)
        {
            if (target.Elements == null || target.Elements.Length == 0)
            {
                DisplayInfoMessage(ZenlatorI18N.Instance["NO_ELEMENTS_AVAILABLE"]);
                if (_mode == TargetType.Surface)
                    _detectionButton.Mode = SurfaceDetectionButton.ButtonMode.Elements;
            }
            else
            {
                DisplayInfoMessage(string.Format(ZenlatorI18N.Instance["TARGET_PLACED"], target.Name), 2f);
            }
        }

        public void OnLoadError(string errorMessage)
        {
        }

        private System.Collections.IEnumerator TakeScreenshot()
        {
#if UNITY_ANDROID && !UNITY_EDITOR
            
                //Check for Android external storage write permission
                if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite)) {
                    int maxTries = 3; // Max number of permission request tries

                    // Request permissiont to user
                    do {
                        Permission.RequestUserPermission(Permission.ExternalStorageWrite);
                        yield return new WaitForSeconds(1f);

                        // If the user doesn't give permission show message
                        if (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite)) {
                            ToastHelper.ShowToast(ZenlatorI18N.Instance.Get("EXTERNAL_STORAGE_PERMISSION_DENIED"), true);
                            if (--maxTries == 0) yield break; // If the tries run out, we finish the coroutine
                            yield return new WaitForSeconds(5f); // Retry permission request after 5s
                        }
                    } while (!Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite));
                }
#endif

            // Create and display watermark
            var watermarkView = ZenlatorUIManager.Instance.CreateView(ViewControllerType.Watermark);
            var watermarkVC = watermarkView.GetComponent<WatermarkViewController>();
            watermarkVC.Init(true, true);

            NavigationController.PushView(watermarkView);

            // Await end of frame to display watermark
            yield return new WaitForEndOfFrame();

            // Take and save screenshot

            var config = GlobalConfig.Instance;
            string fileName = config.CompanyName + String.Format("_{0}.png", DateTime.Now.ToString("HHmmssfff"));

            Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();

            var saveResult = NativeGallery.SaveImageToGallery(tex, config.CompanyName, fileName);
            Debug.Log("Permission result: " + saveResult);
            Destroy(tex);

            // Hide watermark
            yield return new WaitForSeconds(1f);

            NavigationController.PopViewController();

            DisplayInfoMessage(saveResult == NativeGallery.Permission.Granted
                ? String.Format(ZenlatorI18N.Instance["SCREENSHOT_SAVED"], fileName)
                : ZenlatorI18N.Instance["EXTERNAL_STORAGE_PERMISSION_DENIED"], 2f);
        }

        private void ShowDetectEnvironment()
        {
            if (_showDetectionCoroutine != null)
            {
                StopCoroutine(_showDetectionCoroutine);
                _showDetectionCoroutine = null;
            }

            _detectionAnim.SetActive(true);
            var canvasGroup = _detectionAnim.GetComponent<CanvasGroup>();
            canvasGroup.DOKill();

            canvasGroup.alpha = 0f;
            canvasGroup.DOFade(1f, 1f);

            _phoneImage.localPosition = Vector3.zero;
            FixMaskedTablePosition();

            _phoneImage.DOKill();
            _phoneSequence?.Kill();
            _phoneSequence = null;

            _phoneImage.DOLocalMoveX(-PhoneMovementX, PhoneMovementTime)
                .SetEase(Ease.InOutCubic)
                .OnUpdate(() => FixMaskedTablePosition())
                .OnComplete(() =>
                {
                    var phoneSequence = DOTween.Sequence();
                    phoneSequence.Append(_phoneImage.DOLocalMoveX(PhoneMovementX, PhoneMovementTime*2).SetEase(Ease.InOutQuad));
                    phoneSequence.Append(_phoneImage.DOLocalMoveX(-PhoneMovementX, PhoneMovementTime*2).SetEase(Ease.InOutQuad));
                    phoneSequence.OnUpdate(() => FixMaskedTablePosition());
                    phoneSequence.SetLoops(-1);
                    phoneSequence.Play();

                    _phoneSequence = phoneSequence;
                });
        }

        private void HideDetectEnvironment(bool instant = false)
        {
            if (_showDetectionCoroutine != null)
            {
                StopCoroutine(_showDetectionCoroutine);
                _showDetectionCoroutine = null;
            }

            if (_detectionAnim.activeSelf)
            {
                _phoneImage.DOKill();
                _phoneSequence?.Kill();
                _phoneSequence = null;

                var canvasGroup = _detectionAnim.GetComponent<CanvasGroup>();
                canvasGroup.DOKill();

                if (instant)
                {
                    canvasGroup.alpha = 0f;
                    _detectionAnim.SetActive(false);
                }
                else
                {
                    canvasGroup.DOFade(0f, 1f).OnComplete(() =>
                    {
                        _detectionAnim.SetActive(false);
                    });
                }
            }
        }

        private void FixMaskedTablePosition()
        {
            _maskedTable.position = _normalTable.position;
        }

        private ARMode GetSurfaceMode(ARMode features)
        {
            if ((features & ARMode.ARFoundation) != 0)
                return ARMode.ARFoundation;

            if ((features & ARMode.GyroscopeSurfaceDetection) != 0)
                return ARMode.GyroscopeSurfaceDetection;

            return ARMode.None;
        }

        private ARMode GetMarkerMode(bool worldTrackingPreferred, ARMode features)
        {
            if ((features & ARMode.ARFoundation) != 0 && worldTrackingPreferred)
                return ARMode.ARFoundation;

            if ((features & ARMode.ImageMarkerTracking) != 0)
                return ARMode.ImageMarkerTracking;

            return ARMode.None;
        }
    }
}
