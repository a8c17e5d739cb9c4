using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using QuanoNix.Service;
using QuanoNix.Util;
using SceneTrackingPlayer;
using SceneTrackingPlayer.UI.Components;
using SceneTrackingPlayer.UI.ViewControllers;
using UnityEngine;
using UnityEngine.UI;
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
        public string Host = "http://127.0.0.1:8085";
        public string Token;
        public string DataDir = Path.Combine(Path.GetTempPath(), "zenlator-player");
        public bool UsesHome = true;
        public string BackgroundUrl;
        public string WebSiteUrl = "https://example.com/";
    }

    /// <summary>
    /// Builds in code what the app's scene holds: the scene objects with their inspector values, the
    /// canvas with its navigation controller, and the view prefabs the UI manager makes views from.
    /// </summary>
    public static class PlayerScene
    {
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
        };

        /// <summary>Views whose root is a button: the backdrop that closes them.</summary>
        private static readonly int[] BackdropViews = { Views.Contextual };

        /// <summary>Builds the scene and wakes it; its Start messages run with the first frame.</summary>
        public static NavigationController Build(PlayerSettings settings)
        {
            EngineHost.PersistentDataPath = settings.DataDir;
            Directory.CreateDirectory(settings.DataDir);
            ZenlatorRestService.Instance = new SceneTrackingRestServiceImpl
            {
                Api = SceneTrackingRestServiceImpl.Environment.Custom,
                CustomHost = settings.Host.TrimEnd('/')
            };

            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);

            var scene = new GameObject("Scene");
            scene.SetActive(false);
            scene.AddComponent<Scheduler>();
            var config = scene.AddComponent<GlobalConfig>();
            Set(config, "_companyName", "Sample Company");
            Set(config, "_companyLogo", new Texture2D(244, 70));
            Set(config, "_bgScreen", new Texture2D(108, 192));
            Set(config, "_aboutImage", new Texture2D(108, 192));
            Set(config, "_webSiteUrl", settings.WebSiteUrl);
            Set(config, "_bgUrl", settings.BackgroundUrl);
            Set(config, "_usesHome", settings.UsesHome);
            var auth = scene.AddComponent<ZenlatorAuthManager>();
            if (settings.Token != null)
            {
                Set(auth, "_token", settings.Token);
            }
            scene.AddComponent<ZenlatorLicenseManager>();
            var strings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "I18N", "en.json");
            Set(scene.AddComponent<ZenlatorI18N>(), "_strings", new TextAsset(File.ReadAllText(strings)));

            var canvas = new GameObject("Canvas");
            canvas.AddComponent<RectTransform>();
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<CanvasScaler>();
            var navigation = canvas.AddComponent<NavigationController>();

            var ui = scene.AddComponent<ZenlatorUIManager>();
            Set(ui, "_defaultNavigationController", navigation);
            Set(ui, "_views", ViewTable.Select(v => new ZenlatorUIManager.ViewPrefab
            {
                Id = v.Id,
                Prefab = BuildView(v.Name, v.Controller, BackdropViews.Contains(v.Id), prefabs.transform)
            }).ToArray());
            scene.AddComponent<MainController>();
            scene.SetActive(true);
            return navigation;
        }

        private static GameObject BuildView(string name, Type controller, bool backdrop, Transform prefabs)
        {
            var view = NewChild(name, prefabs);
            view.AddComponent<CanvasGroup>();
            if (backdrop)
            {
                view.AddComponent<Button>();
            }
            Fill(view.AddComponent(controller), prefabs);
            return view;
        }

        /// <summary>
        /// Gives each unassigned serialized field of the component a child holding what the field
        /// asks for; a field named ...Prefab gets a prefab of its own.
        /// </summary>
        private static void Fill(Component component, Transform prefabs)
        {
            for (var t = component.GetType(); t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            {
                foreach (var field in t.GetFields(Fields))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), false)
                        || field.GetValue(component) as UnityEngine.Object != null)
                    {
                        continue;
                    }
                    if (field.Name.EndsWith("Prefab"))
                    {
                        field.SetValue(component, BuildPrefab(field.Name, prefabs));
                    }
                    else if (field.FieldType == typeof(GameObject))
                    {
                        field.SetValue(component, NewChild(field.Name, component.transform));
                    }
                    else if (typeof(Component).IsAssignableFrom(field.FieldType) && !field.FieldType.IsAbstract)
                    {
                        field.SetValue(component, NewPart(field.Name, field.FieldType, component.transform));
                    }
                }
            }
        }

        private static Component NewPart(string name, Type type, Transform parent)
        {
            var go = NewChild(name, parent);
            var part = go.AddComponent(type);
            if (part is Image)
            {
                go.AddComponent<LayoutElement>();
                go.AddComponent<AspectRatioFitter>();
            }
            else if (part is Text)
            {
                go.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 60);
            }
            else if (part is ScrollRect scroll)
            {
                scroll.content = NewChild("Content", go.transform).GetComponent<RectTransform>();
            }
            return part;
        }

        /// <summary>The prefabs the views instantiate: cards, option rows, separator lines.</summary>
        private static GameObject BuildPrefab(string field, Transform prefabs)
        {
            GameObject prefab;
            switch (field)
            {
                case "_projectCardPrefab":
                    prefab = NewChild("ProjectCard", prefabs);
                    prefab.AddComponent<Button>();
                    Fill(prefab.AddComponent<ProjectCard>(), prefabs);
                    break;
                case "_buttonPrefab":
                    prefab = NewChild("OptionButton", prefabs);
                    prefab.AddComponent<Button>();
                    Fill(prefab.AddComponent<OptionButton>(), prefabs);
                    break;
                default:
                    prefab = NewChild(field.TrimStart('_').Replace("Prefab", ""), prefabs);
                    break;
            }
            return prefab;
        }

        private static GameObject NewChild(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.transform.SetParent(parent, false);
            return go;
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Fields).SetValue(target, value);
        }
    }
}
