/*
 * Scene loader that gives the on-loaded hook an empty body, so the base class's on-loaded events
 * for a target are not triggered.
 */
using QuanoNix;
using QuanoNix.Model;
using Zenlator.MobileSDK;
using Zenlator.SDK;
using Zenlator.SDK.UI;
using SceneTrackingPlayer.UI.ViewControllers;
using UnityEngine;

namespace SceneTrackingPlayer
{
	public class SpacesSceneLoader : ZenlatorSceneLoader
	{
        protected override void TriggerOnLoadedEvents(Target target, GameObject targetObj)
        {
            // Do nothing
        }
	}
}
