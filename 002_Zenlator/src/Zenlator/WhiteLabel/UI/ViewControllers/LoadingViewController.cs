/*
 * Shows a portrait loading screen of three dots that pulse in the company color one after another.
 * Each showing kills any earlier loops and starts three endless sequences. Back is routed through
 * the optional OnCancel check, and popping fades the view out before the base pop, killing the
 * loops with it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Zenlator.SDK.UI;

namespace Zenlator.WhiteLabel.UI.ViewControllers
{
    public class LoadingViewController : UIViewController
    {
        #region Serialized Fields

        /// <summary>
        /// Resting color of the dots; the active color is read from the global config each time the
        /// view shows.
        /// </summary>
        [SerializeField] private Color _inactiveDotColor = new Color32(216, 216, 216, 255);
            
        [SerializeField] private Image _dot1;
        
        [SerializeField] private Image _dot2;
        
        [SerializeField] private Image _dot3;

        #endregion

        #region Private Constants

        private const float DotDelay = 0.2f;
        private const float DotFadeInTime = 0.1f;
        private const float DotFadeOutTime = 0.35f;
        private const float DotActiveTime = 0.05f;

        #endregion
        
        #region Private Attributes

        private Color _activeDotColor;

        /// <summary>
        /// Starts empty so the kill loop on first showing has nothing to stop.
        /// </summary>
        private Sequence[] _dotAnims = new Sequence[0];
        
        #endregion

        #region Public Fields

        /// <summary>
        /// Asked on back: null or true lets the base back run, false keeps the view.
        /// </summary>
        public Func<bool> OnCancel { get; set; }

        #endregion

        #region Navigation Methods

        public override void OnEntersForeground(bool newView)
        {
            base.OnEntersForeground(newView);

            Screen.orientation = ScreenOrientation.Portrait;
            _activeDotColor = GlobalConfig.Instance.CompanyColor;
            
            // Reset so each showing starts from the resting color even if earlier loops were
            // killed mid fade.
            _dot1.color = _inactiveDotColor;
            _dot2.color = _inactiveDotColor;
            _dot3.color = _inactiveDotColor;

            // The loops of an earlier showing end before new ones start.
            foreach (var anim in _dotAnims) anim.Kill();

            // Each sequence lasts 0.9 s. Dot 1 is 0.1 + 0.05 + 0.35 + 0.4; dot 2 adds 0.2 before
            // and 0.2 after; dot 3 waits 0.4 before. Equal lengths keep the three dots 0.2 s apart
            // on every loop.
            var dot1Anim = DOTween.Sequence();
            dot1Anim.Append(_dot1.DOColor(_activeDotColor, DotFadeInTime));
            dot1Anim.AppendInterval(DotActiveTime);
            dot1Anim.Append(_dot1.DOColor(_inactiveDotColor, DotFadeOutTime));
            dot1Anim.AppendInterval(DotDelay * 2f);
            // -1 loops forever, so the sequences end only when killed.
            dot1Anim.SetLoops(-1);
            dot1Anim.Play();

            var dot2Anim = DOTween.Sequence();
            dot2Anim.AppendInterval(DotDelay);
            dot2Anim.Append(_dot2.DOColor(_activeDotColor, DotFadeInTime));
            dot2Anim.AppendInterval(DotActiveTime);
            dot2Anim.Append(_dot2.DOColor(_inactiveDotColor, DotFadeOutTime));
            dot2Anim.AppendInterval(DotDelay);
            dot2Anim.SetLoops(-1);
            dot2Anim.Play();

            var dot3Anim = DOTween.Sequence();
            dot3Anim.AppendInterval(DotDelay * 2f);
            dot3Anim.Append(_dot3.DOColor(_activeDotColor, DotFadeInTime));
            dot3Anim.AppendInterval(DotActiveTime);
            dot3Anim.Append(_dot3.DOColor(_inactiveDotColor, DotFadeOutTime));
            dot3Anim.SetLoops(-1);
            dot3Anim.Play();
            _dotAnims = new[] { dot1Anim, dot2Anim, dot3Anim };
        }

        public override void OnBack()
        {
            if (OnCancel == null || OnCancel())
            {
                base.OnBack();
            }
        }

        public override void OnPopped()
        {
            // The base pop is deferred until the 0.6 s fade has ended; the dot loops end with it.
            View.GetComponent<CanvasGroup>().DOFade(0f, 0.6f).OnComplete(() =>
            {
                foreach (var anim in _dotAnims) anim.Kill();
                base.OnPopped();
            });
        }

        #endregion
    }
}
