/*
 * Provides the REST client for the scene-tracking player. A static accessor installs a
 * SceneTrackingRestServiceImpl into the shared ZenlatorRestService slot, and the implementation
 * chooses its host from the Api environment. Requests go through the base class's RestCall. Login
 * hands the returned JWT to the auth manager before calling back, and the later GET calls put
 * Token in their query string. OnRequestWillPerform adds an App header to each request the base
 * passes it.
 */
using QuanoNix.Service;
using QuanoNix.Scripts.Rest.Modules;
using Ixlatia.Model;
using UnityEngine.Networking;

namespace SceneTrackingPlayer
{
    /// <summary>
    /// Returns the shared ZenlatorRestService instance as a SceneTrackingRestServiceImpl. If the
    /// current instance is of any other type, it is replaced.
    /// </summary>
    public static class SceneTrackingRestService
    {
        public static SceneTrackingRestServiceImpl Instance
        {
            get
            {
                // This is a type check, not a null check. An empty slot or a service of any other
                // type is replaced by a new instance, and that new instance starts on Stage.
                if (!(ZenlatorRestService.Instance is SceneTrackingRestServiceImpl))
                {
                    ZenlatorRestService.Instance = new SceneTrackingRestServiceImpl();
                }
                return (SceneTrackingRestServiceImpl)ZenlatorRestService.Instance;
            }
        }
    }

    public class SceneTrackingRestServiceImpl : RestServiceBase
    {
        public enum Environment
        {
            Stage,
            Studio,
            Master,
            Custom
        }

        public const string MasterHostUrl = "https://master.zenlator.com";
        public const string StageHostUrl = "https://stage.zenlator.com";
        public const string StudioHostUrl = "https://studio.zenlator.com";

        private const string ApiSubdomain = "/api";
        private string _customUrl;

        public Environment Api { get; set; }

        public string CustomHost { get; set; }

        /// <summary>
        /// When Api is Custom and CustomHost is null, this gives just "/api", because C# string
        /// concatenation treats null as empty.
        /// </summary>
        public override string ApiUrl => HostUrl + ApiSubdomain;
        
        public string HostUrl
        {
            get
            {
                switch (Api)
                {
                    // CustomHost is returned exactly as set. A trailing slash on it would produce
                    // a double slash before api in ApiUrl.
                    case Environment.Custom: return CustomHost;
                    case Environment.Master: return MasterHostUrl;
                    case Environment.Stage: return StageHostUrl;
                    // Studio is reached through the default branch, so any value outside the four
                    // named members also maps to the studio host.
                    default: return StudioHostUrl;
                }
            }
        }

        public SceneTrackingRestServiceImpl()
        {
            // A new instance targets Stage. Set Api, and CustomHost when using Custom, before the
            // first call to reach any other host.
            Api = Environment.Stage;
        }
        
        public void Login(string email, string password, System.Action<AuthData, RestError> onResponse)
        {
            var creds = new Credentials
            {
                Email = email,
                Password = password
            };
            
            // The token is stored only when there is no error. onResponse runs in both cases,
            // after the token is stored.
            RestCall<AuthData>("users/auth", UnityWebRequest.kHttpVerbPOST, creds, (authData, error) => {
                if (error == null) {
                    QuanoNix.Util.SingletonBehaviour<ZenlatorAuthManager>.Instance.SetToken(authData.Jwt);
                }

                onResponse(authData, error);
            });
        }

        public void GetUserProfile(System.Action<Profile, RestError> onResponse)
        {
            // The token travels as a query parameter, not as a header.
            RestCall<Profile>("users/profile?token=" + Token, UnityWebRequest.kHttpVerbGET, null, onResponse);
        }

        public void GetDatasheets(System.Action<System.Collections.Generic.List<QuanoNix.Model.DatasheetRef>, RestError> onResponse)
        {
            RestCall<System.Collections.Generic.List<QuanoNix.Model.DatasheetRef>>("datasheets?token=" + Token, UnityWebRequest.kHttpVerbGET, null, onResponse);
        }

        public void GetProjectsWithLaunchpads(System.Action<QuanoNix.Model.Project[], RestError> onResponse)
        {
            RestCall<QuanoNix.Model.Project[]>("projects?withLaunchpads=true&token=" + Token, UnityWebRequest.kHttpVerbGET, null, onResponse);
        }
        
        public void GetUserPlan(System.Action<QuanoNix.Model.UserAccountChange, System.Collections.Generic.Dictionary<string, string>, RestError> onResponse)
        {
            // Makes the protected base method public, with the same three-argument callback.
            GetUserPlanProtected(onResponse);
        }

        protected override void OnRequestWillPerform(UnityWebRequest request)
        {
            // Every request handed to this hook gets the header App set to Player.
            request.SetRequestHeader("App", "Player");
        }
    }
}
