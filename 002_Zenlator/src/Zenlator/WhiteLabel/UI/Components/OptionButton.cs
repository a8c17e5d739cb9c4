using System;
using UnityEngine;
using UnityEngine.UI;

namespace Zenlator.WhiteLabel.UI.Components
{
    /// <summary>A menu row: shows its option's text and hands the option to the callback when tapped.</summary>
    public class OptionButton : MonoBehaviour
    {
        public class Option
        {
            public string Text { get; set; }

            public int Tag { get; set; }
        }

        [SerializeField] private Text _text;

        private Option _option;

        public Option MenuOption
        {
            set
            {
                _option = value;
                _text.text = value.Text;
            }
        }

        public Action<Option> Callback { private get; set; }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => Callback?.Invoke(_option));
        }
    }
}
