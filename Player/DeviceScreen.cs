using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Zenlator.SDK.UI;

namespace Player
{
    /// <summary>
    /// Stands in for the device's screen and touch: describes the top view as text (its name, the
    /// images that show a picture, the visible texts and buttons) and taps its buttons by name.
    /// </summary>
    public static class DeviceScreen
    {
        public static string Describe(NavigationController navigation)
        {
            var top = navigation.GetTopViewController();
            if (top == null)
            {
                return "== (no view) ==";
            }
            var text = new StringBuilder("== " + top.name.Replace("(Clone)", "") + " ==");
            var images = top.GetComponentsInChildren<Image>()
                .Where(i => i.isActiveAndEnabled && i.sprite != null)
                .Select(i => $"{i.name} {i.sprite.texture.width}x{i.sprite.texture.height}").ToArray();
            if (images.Length > 0)
            {
                text.Append("\n  images: ").Append(string.Join(", ", images));
            }
            var buttons = Buttons(top);
            var captions = buttons.Values.Where(b => b.gameObject != top.gameObject)
                .SelectMany(b => b.GetComponentsInChildren<Text>()).ToList();
            foreach (var label in top.GetComponentsInChildren<Text>().Except(captions))
            {
                if (label.isActiveAndEnabled && !string.IsNullOrEmpty(label.text) && !Faded(label.transform))
                {
                    text.Append($"\n  {label.name}: \"{label.text}\"");
                }
            }
            foreach (var button in buttons)
            {
                var caption = button.Value.gameObject == top.gameObject ? ""
                    : string.Join(" ", button.Value.GetComponentsInChildren<Text>().Select(l => l.text).Where(l => l != ""));
                text.Append($"\n  [{button.Key}]").Append(caption == "" ? "" : $" \"{caption}\"")
                    .Append(button.Value.interactable ? "" : " (disabled)");
            }
            return text.ToString();
        }

        /// <summary>Taps a visible, interactable button of the top view; false when there is none by that name.</summary>
        public static bool Tap(NavigationController navigation, string name)
        {
            var top = navigation.GetTopViewController();
            if (top == null || !Buttons(top).TryGetValue(name, out var button) || !button.interactable)
            {
                return false;
            }
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // As the engine does with an exception from an event handler: logged, and the app goes on.
                Debug.LogException(e);
            }
            return true;
        }

        /// <summary>Under a canvas group faded out to nothing.</summary>
        private static bool Faded(Transform part)
        {
            for (; part != null; part = part.parent)
            {
                var group = part.GetComponent<CanvasGroup>();
                if (group != null && group.alpha == 0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>The visible buttons by name; a name shared by several is numbered: Card#1, Card#2.</summary>
        private static Dictionary<string, Button> Buttons(UIViewController top)
        {
            var buttons = top.GetComponentsInChildren<Button>().Where(b => b.isActiveAndEnabled).ToList();
            var named = new Dictionary<string, Button>();
            foreach (var group in buttons.GroupBy(b => b.name.Replace("(Clone)", "")))
            {
                var i = 0;
                foreach (var button in group)
                {
                    named[group.Count() == 1 ? group.Key : group.Key + "#" + ++i] = button;
                }
            }
            return named;
        }
    }
}
