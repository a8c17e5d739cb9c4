/*
 * A clickable card whose title is fitted to the width of its Text: SetTitle only stores the string
 * and marks it dirty, and the next Update shortens it with a trailing "..." until StringUtil
 * measures it within the rect width. Start forwards the button's clicks to OnClick, which may be
 * null.
 */
using SceneTrackingPlayer.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace SceneTrackingPlayer.UI.Components
{
    public class ProjectCard : MonoBehaviour
    {
        [SerializeField]
        private Text _title;

        private string _text;
        private bool _dirty;

        public Action OnClick { get; set; }

        private void Start()
        {
            GetComponent<Button>().onClick.AddListener(() => { OnClick?.Invoke(); });

            if (_text != null)
            {
                SetTitle(_text);
            }
        }

        public void Update()
        {
            if (_dirty && _text != null)
            {
                // Width is read at Update time, so the current layout decides the cut; a later
                // resize does not re-run it unless SetTitle is called again.
                var width = _title.rectTransform.rect.width;
                var length = _text.Length;
                while (length > 0 && StringUtil.GetStringLength(_text, _title.font, _title.fontSize, _title.fontStyle) > width)
                {
                    // One character is dropped per pass and "..." re-added: "Building Alpha"
                    // becomes "Building Alp...", "Building Al..." and so on until it fits, or down
                    // to "..." alone.
                    _text = _text.Substring(0, --length).TrimEnd() + "...";
                }
                _title.text = _text;
                _dirty = false;
            }
        }

        public void SetTitle(string title)
        {
            _text = title;
            _dirty = true;
        }
    }
}
