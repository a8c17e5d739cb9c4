/*
 * Runs an edit mode for one placed scene object, where one-finger swipes slide it, two-finger
 * swipes turn it and pinches resize it. Init binds the object and sets up the animation toggle;
 * OnEntersForeground then records the starting transform, adds gesture recognizers and outlines,
 * and lifts the object with a coroutine. Every way out goes through OnExit, which either lowers
 * the object before popping the view or pops at once. OnBack undoes all edits by restoring the
 * recorded transform, and OnPopped removes the outline components that were added on entry.
 */
using System;
using System.Collections;
using cakeslice;
using Zenlator.SDK.Gestures;
using Zenlator.SDK.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
	// ReSharper disable once InconsistentNaming
    public class TransformViewController : UIViewController
    {
	    #region CONSTANTS

		private const float TranslateSwipeSensibility = 0.005f;
		private const float RotateSwipeSensibility = 0.25f;
		
		/// <summary>
		/// The scale limits are compared only against the X component of localScale, so they assume
		/// uniform scaling.
		/// </summary>
		private const float MaxScale = 2.0f;
		private const float MinScale = 0.05f;

		#endregion
		
        #region GUI ATTRIBUTES

        [SerializeField]
        private Button _closeButton;

        [SerializeField]
        private Button _helpButton;
        
        [SerializeField]
        private Button _doneButton;

        [SerializeField]
        private Image _doneImage;

        [SerializeField]
        private Button _trashButton;
        
        [SerializeField]
        private Button _toggleAnimButton;
        
        [SerializeField]
        private Image _playIcon;
        
        [SerializeField]
        private Image _stopIcon;

        [SerializeField]
        private GameObject _helpOverlay;
        
        [SerializeField]
        private Button _gotItOverlayButton;

        [Header("Floating Configuration")]
        [SerializeField]
        private AnimationCurve _startFloating;

        [SerializeField]
        private float _startFloatingDuration;

        [SerializeField]
        private AnimationCurve _stopFloating;
        
        [SerializeField]
        private float _stopFloatingDuration;

        [SerializeField]
        private float _floatingHeight;
        
        #endregion

        #region PRIVATE ATTRIBUTES
        
        private SwipeGestureRecognizer _swipeRecognizerTranslate;
        private SwipeGestureRecognizer _swipeRecognizerRotate;
		private PinchGestureRecognizer _pinchRecognizer;

        /// <summary>
        /// This is the object being edited. Init must set it before the view enters the foreground,
        /// since every gesture and animation reads it.
        /// </summary>
        private GameObject _controlledObject;
        private Animation _animation;

        /// <summary>
        /// These values are recorded on first entry, before the lift, so restoring them in OnBack
        /// also cancels the floating offset.
        /// </summary>
        private Quaternion _initRotation;
        private Vector3 _initPosition;
        private Vector3 _initScale;

        private OutlineEffect _cameraEffect;
        private Outline[] _outlines;

        /// <summary>
        /// Only one floating coroutine is tracked at a time. OnExit and the trash button stop it
        /// before starting another or destroying the object.
        /// </summary>
        private Coroutine _floatingCoroutine;
        private Vector3 _initBoundsCenter;
		private CanvasGroup _canvasGroup;

        #endregion

        #region PUBLIC METHODS

		public void Init(GameObject controlled)
		{
            _controlledObject = controlled;

            // The CanvasGroup blocks input to the whole view while a floating animation runs.
            _canvasGroup = View.GetComponent<CanvasGroup>();

            // Init GUI
            var conf = GlobalConfig.Instance;
            _doneButton.gameObject.SetActive(false);
            _doneButton.colors = conf.ButtonColors;
            _doneImage.color = conf.SecondaryColor;
			_doneButton.gameObject.SetActive(true);
		        
            // GUI for controlled object animation
            _animation = controlled.GetComponent<Animation>();
            // The toggle button shows whichever icon matches the current playback state and is
            // made its target graphic, so the button's tint follows the visible icon.
            if (_animation != null)
            {
                if (_animation.isPlaying)
                {
                    _stopIcon.gameObject.SetActive(true);
                    _playIcon.gameObject.SetActive(false);

                    _toggleAnimButton.targetGraphic = _stopIcon;
                }
                else
                {
                    _playIcon.gameObject.SetActive(true);
                    _stopIcon.gameObject.SetActive(false);

                    _toggleAnimButton.targetGraphic = _playIcon;
                }
                    
                _toggleAnimButton.interactable = true;
            }
            else
            {
                _toggleAnimButton.interactable = false;
            }

            // Toggling playback also leaves the editor with the lowering animation, so the user
            // goes back to the previous view after pressing it.
            _toggleAnimButton.onClick.AddListener(() =>
			{
				if (_animation.isPlaying)
				{
					_animation.Stop();
				}
				else
				{
					_animation.Play();
				}
				OnExit(true);
			});
		}

		#endregion
        #region LIFECYCLE STATES

		public override void OnEntersForeground(bool newView)
		{
            base.OnEntersForeground(newView);

            // Setup runs only when the view is new. A return to the foreground after a pushed view
            // would otherwise add a second set of recognizers, listeners and outlines.
            if (newView)
            {
                // Store initial object position, rotation, scale
                var transform = _controlledObject.transform;
                _initRotation = transform.localRotation;
                _initPosition = transform.localPosition;
                _initScale = transform.localScale;
                
                // Init gesture recognizers
                _swipeRecognizerTranslate = gameObject.AddComponent<SwipeGestureRecognizer>();
                _swipeRecognizerTranslate.FingersRequired = 1;
                _swipeRecognizerTranslate.OnSwipe += OnTranslate;

                _swipeRecognizerRotate = gameObject.AddComponent<SwipeGestureRecognizer>();
                _swipeRecognizerRotate.FingersRequired = 2;
                _swipeRecognizerRotate.OnSwipe += OnRotate;

                _pinchRecognizer = gameObject.AddComponent<PinchGestureRecognizer>();
                _pinchRecognizer.OnPinch += OnScale;

                // Init GUI
                _closeButton.onClick.AddListener(OnBack);
                _helpButton.onClick.AddListener(() => { _helpOverlay.SetActive(true); });
                _gotItOverlayButton.onClick.AddListener(() => { _helpOverlay.SetActive(false); });
                _doneButton.onClick.AddListener(() => { OnExit(true); });
                _trashButton.onClick.AddListener(() =>
                {
                    if (_floatingCoroutine != null)
                    {
                        StopCoroutine(_floatingCoroutine);
                        _floatingCoroutine = null;
                    }

                    // The object is destroyed first and the exit is not animated, because the
                    // lowering coroutine would read the destroyed object's transform.
                    Destroy(_controlledObject);
                    
                    OnExit(false);
                });

                // Disable user interaction while playing floating animation
                _canvasGroup.interactable = false;

                // Add highlight shader
                var globalConfig = GlobalConfig.Instance;
                var cam = Camera.main;
                // The outline effect goes on the main camera and is removed again in OnPopped. The
                // alpha of 0.9 makes the company-coloured line slightly see-through.
                _cameraEffect = cam.gameObject.AddComponent<OutlineEffect>();
                var color = globalConfig.CompanyColor;
                color.a = 0.9f;
                _cameraEffect.lineColor0 = color;
                _cameraEffect.fillAmount = 0.2f;
                _cameraEffect.lineThickness = 2.0f;
                _cameraEffect.cornerOutlines = true;

                // Highlight selected object
                var renderers = _controlledObject.GetComponentsInChildren<Renderer>();
                // Each child renderer gets its own Outline so the whole object is highlighted. The
                // array is kept so OnPopped can remove them.
                _outlines = new Outline[renderers.Length];
                for (uint i = 0; i < renderers.Length; ++i)
                {
                    _outlines[i] = renderers[i].gameObject.AddComponent<Outline>();
                }
                
                // Start floating animation
                _floatingCoroutine = StartCoroutine(FloatingStartAnimation(() =>
                {
                    _canvasGroup.interactable = true;
                }));
            }
        }		
        
        // Back button handling
        public override void OnBack()
        {
            // Help overlay currently visible?
            if (_helpOverlay.activeSelf)
            {
                _helpOverlay.SetActive(false);
            }
            else
            {
                // Restore initial position, rotation and scale
                var transform = _controlledObject.transform;
                // Restoring localPosition, localRotation and localScale undoes every translate,
                // rotate and pinch, along with the floating lift.
                transform.localPosition = _initPosition;
                transform.localRotation = _initRotation;
                transform.localScale = _initScale;
                
                OnExit(false);
            }
        }
        
        public override void OnPopped()
        {
            base.OnPopped();
            // These components were created in OnEntersForeground.
            Destroy(_cameraEffect);
            foreach (var outline in _outlines)
            {
                Destroy(outline);
            }
        }

        #endregion

        #region PRIVATE METHODS
        
        public void OnExit(bool animated)
        {
            // A running start or stop animation is stopped so two coroutines never drive the
            // object's height at once.
            if (_floatingCoroutine != null)
            {
                StopCoroutine(_floatingCoroutine);
            }

            if (animated)
            {
                _canvasGroup.interactable = false;
                // The view is popped only after the object has been lowered, and input stays
                // disabled until then.
                _floatingCoroutine = StartCoroutine(FloatingStopAnimation(() =>
                {
                    NavigationController.PopViewController();
                }));
            }
            else
            {
                NavigationController.PopViewController(); 
            }
        }
        
        private IEnumerator FloatingStartAnimation(Action onEnd)
        {
            var currentTime = 0.0f;
            var transform = _controlledObject.transform;
            // The lift is measured from the recorded starting height, not from the current height.
            // Each frame sets y to start plus height times the curve value at normalized time.
            var startY = _initPosition.y;
            while (currentTime < _startFloatingDuration)
            {
                currentTime += Time.deltaTime;
                var normalized = currentTime / _startFloatingDuration;
                var pos = transform.localPosition;
                pos.y = startY + _floatingHeight * _startFloating.Evaluate(normalized);
                transform.localPosition = pos;
                yield return null;
            }
            
            // The last frame can overshoot, giving a normalized time above 1. Setting y exactly to
            // start plus height removes that error whatever the curve ends at. If the duration is
            // zero or negative, the loop is skipped and the object jumps straight to this height.
            var posEnd = transform.localPosition;
            posEnd.y = startY + _floatingHeight;
            transform.localPosition = posEnd;
            
            onEnd?.Invoke();
        }
        
        private IEnumerator FloatingStopAnimation(Action onEnd)
        {
            var currentTime = 0.0f;
            var transform = _controlledObject.transform;
            // Lowering starts from the current height, so it ends one floating height below
            // wherever the object was when the exit began.
            var startY = transform.localPosition.y;
            while (currentTime < _stopFloatingDuration)
            {
                currentTime += Time.deltaTime;
                var normalized = currentTime / _stopFloatingDuration;
                var pos = transform.localPosition;
                pos.y = startY - _floatingHeight * _stopFloating.Evaluate(normalized);
                transform.localPosition = pos;
                yield return null;
            }
            
            // The final snap mirrors the start animation and removes any overshoot from the last
            // frame.
            var posEnd = transform.localPosition;
            posEnd.y = startY - _floatingHeight;
            transform.localPosition = posEnd;

            onEnd?.Invoke();
        }

        private bool OnTranslate(Vector2 swipeDelta)
        {
            var mainCamera = Camera.main;
            // Two screen points are projected at the object's distance from the camera: the screen
            // corner and the corner offset by the swipe. The world distance between them is how
            // far the swipe moves the object at its depth.
            var refWorldPos = mainCamera.ScreenToWorldPoint(new Vector3(mainCamera.pixelWidth, mainCamera.pixelHeight, 
                (_controlledObject.transform.position - mainCamera.transform.position).magnitude));
            
            var movement = (mainCamera.ScreenToWorldPoint(new Vector3(mainCamera.pixelWidth + swipeDelta.x, 
                                                                  mainCamera.pixelHeight + swipeDelta.y, 
                                                                  (_controlledObject.transform.position - mainCamera.transform.position).magnitude)) - refWorldPos).magnitude;

            // Both axes are perpendicular to world up, so translation stays horizontal and the
            // object's height never changes. The swipe supplies only the direction and movement
            // supplies the length.
            var camForward =  Vector3.ProjectOnPlane(mainCamera.transform.forward, Vector3.up);
            var camRight = Vector3.Cross(Vector3.up, camForward);
            var delta = swipeDelta.normalized;
            var translation = (delta.x*camRight + delta.y*camForward) * movement;
            
            _controlledObject.transform.Translate(translation, Space.World);
            
            return false;
        }
        
        private bool OnRotate(Vector2 swipeDelta)
        {
            var camForward = Camera.main.transform.forward;
            var worldUp = Vector3.up;
            var camRight = Vector3.Cross(worldUp, camForward);
            
            // The larger component of the swipe picks the axis. For example, a swipe of (40, 10)
            // turns the object -10 degrees about world up through its bounds centre, and (5, -20)
            // tips it -5 degrees about the camera's right axis.
            if (Mathf.Abs(swipeDelta.x) > Mathf.Abs(swipeDelta.y))
            {
                _controlledObject.transform.RotateAround(GetRendererBounds(_controlledObject).center, worldUp,
                    -swipeDelta.x * RotateSwipeSensibility);
            }
            else
            {
                _controlledObject.transform.RotateAround(GetRendererBounds(_controlledObject).center, camRight,
                    swipeDelta.y * RotateSwipeSensibility);
            }
            
            return false;
        }
        
        private bool OnScale(float scale)
        {
            var bounds = GetRendererBounds(_controlledObject);
            // The pivot is the bottom centre of the combined bounds, so the object grows or
            // shrinks while its base stays put.
            var scalePivot = bounds.center;
            scalePivot.y -= bounds.extents.y;
            // The object's scale stays between MinScale and MaxScale over any number of pinches.
            var currentScale = _controlledObject.transform.localScale.x;
            // The factor is clamped relative to the current size. With currentScale 1.5 and a
            // pinch of 2, the upper limit is 2 / 1.5 ≈ 1.333, so the new X scale becomes exactly
            // 2.0.
            scale = Mathf.Clamp(scale, MinScale / currentScale, MaxScale / currentScale);

            ScaleAround(_controlledObject, scalePivot, _controlledObject.transform.localScale * scale);
            
            return false;
        }
        
        private void ScaleAround(GameObject target, Vector3 worldPoint, Vector3 newScale)
        {
            // The object's offset from the pivot is measured in the parent's space. The target
            // must have a parent because both points are converted with
            // parent.InverseTransformPoint.
            Vector3 pivotDelta = target.transform.localPosition -
                                 target.transform.parent.InverseTransformPoint(worldPoint);
            float scaleFactor = newScale.x / target.transform.localScale.x;
            // Scaling the offset by the same factor as the object keeps the pivot point fixed on
            // screen. For example, an offset of (0, 1, 0) with a factor of 2 puts the object 2
            // units above the pivot.
            Vector3 newPosition = target.transform.parent.InverseTransformPoint(worldPoint) +
                                  pivotDelta * scaleFactor;

            target.transform.localScale = newScale;
            target.transform.localPosition = newPosition;
        }
        
        private Bounds GetRendererBounds(GameObject obj)
        {
            // The result is the world-space axis-aligned box that encloses all child renderers.
            var renderers = obj.GetComponentsInChildren<Renderer>();
            if (renderers.Length != 0)
            {
                Bounds bounds = renderers[0].bounds;
                for (uint i = 1; i < renderers.Length; ++i)
                {
                    bounds.Encapsulate(renderers[i].bounds);
                }
                return bounds;
            }
            // With no renderers, an empty Bounds at the world origin is returned, so rotation and
            // scaling then pivot around the origin.
            return new Bounds();
        }

        #endregion
        
    }
}
