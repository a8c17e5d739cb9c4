using System;
using System.Linq;
using QuanoNix.Util;
using UnityEngine;
using Zenlator.WhiteLabel.UI;

namespace Zenlator.SDK.UI
{
    /// <summary>
    /// Makes the views from their prefabs, by the ids in <see cref="Views"/>, and holds the navigation
    /// controller of the main canvas.
    /// </summary>
    public class ZenlatorUIManager : SingletonBehaviour<ZenlatorUIManager>
    {
        /// <summary>The views the app starts on.</summary>
        public enum DefaultViews
        {
            Landing = Views.Home,
            Mode = Views.ModeSelection,
            Projects = Views.Projects,
        }

        [Serializable]
        public class ViewPrefab
        {
            public int Id;
            public GameObject Prefab;
        }

        [SerializeField] private NavigationController _defaultNavigationController;

        [SerializeField] private ViewPrefab[] _views = new ViewPrefab[0];

        public NavigationController DefaultNavigationController => _defaultNavigationController;

        /// <summary>Makes the view registered under the id of any of the view id enums.</summary>
        public GameObject CreateView<T>(T viewId) => CreateView(Convert.ToInt32(viewId));

        public GameObject CreateView(int viewId)
        {
            var entry = _views.FirstOrDefault(v => v.Id == viewId);
            if (entry == null)
            {
                throw new ArgumentException("No view is registered with id " + viewId);
            }
            return Instantiate(entry.Prefab);
        }
    }
}
