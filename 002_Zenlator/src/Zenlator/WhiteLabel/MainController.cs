/*
 * Picks and pushes the first view at startup. With the home screen on, it shows the landing view.
 * Otherwise it fetches the projects and shows mode selection when there is exactly one project, or
 * the project list when there are more.
 */
using QuanoNix.Util;
using Zenlator.SDK.UI;
using Zenlator.WhiteLabel.UI.ViewControllers;
using ZenlatorSDK.Rest;
using SceneTrackingPlayer.UI.ViewControllers;
using UnityEngine;
using Application = UnityEngine.Application;


namespace Zenlator.WhiteLabel
{
    public class MainController : SingletonBehaviour<MainController>
    {
        private async void Start()
        {
            // Log-level messages are written without stack traces. Warnings and errors keep
            // theirs.
            Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);

            GameObject initialView;
            
            if (GlobalConfig.Instance.UsesHome)
            {
                initialView = ZenlatorUIManager.Instance.CreateView(ZenlatorUIManager.DefaultViews.Landing);
            }
            else
            {
                // If the request fails, the awaited task throws and Start stops before any view is
                // pushed.
                var projects = await AsyncZenlatorSmartRestService.Instance.GetProjects();
                // A count of zero also goes to the project list, with an empty array.
                if (projects.Length == 1)
                {
                    var targets = await AsyncZenlatorSmartRestService.Instance.GetTargets(projects[0].Oid);
                    initialView = ZenlatorUIManager.Instance.CreateView(ZenlatorUIManager.DefaultViews.Mode);
                    // The false argument is passed through to Init unchanged.
                    initialView.GetComponent<ModeSelectionController>().Init(projects[0], targets, false);
                }
                else
                {
                    initialView = ZenlatorUIManager.Instance.CreateView(ZenlatorUIManager.DefaultViews.Projects);
                    initialView.GetComponent<ProjectsViewController>().Init(projects, false);
                }
            }

            ZenlatorUIManager.Instance.DefaultNavigationController.PushView(initialView);
        }
    }
}
