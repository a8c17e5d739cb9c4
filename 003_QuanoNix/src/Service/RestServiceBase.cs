/*
 * Wraps a JSON REST API behind callback methods. Each public method on the base class forwards to
 * a private implementation object. That object builds a relative endpoint carrying the auth token
 * as a query parameter, joins it to the subclass's ApiUrl and schedules a coroutine that sends the
 * request. The coroutine lets the subclass add headers through OnRequestWillPerform, unwraps the
 * response envelope and calls back with data, headers or a RestError. The implementation reads
 * ApiUrl, Token and the header hook from the owning instance at call time, so ApiUrl is the only
 * member a subclass must supply.
 */
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using QuanoNix.Util;
using QuanoNix.Aux;
using QuanoNix.Model;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Networking;
using LitJson;

namespace QuanoNix.Service
{
    public abstract class RestServiceBase
    {
        public abstract string ApiUrl { get; }

        /// <summary>
        /// Read again for every request rather than cached. When no auth manager exists it logs and
        /// yields null, and string interpolation turns that null into an empty token value in the
        /// query.
        /// </summary>
        protected string Token
        {
            get
            {
                if (ZenlatorAuthManager.Instance == null)
                {
                    Debug.Log("No auth token has been provided!");

                    return null;
                }

                return ZenlatorAuthManager.Instance.Token;
            }
        }

        /// <summary>
        /// Exposes the cache owned by the implementation object; GetProjectOtf reads through this
        /// same instance.
        /// </summary>
        internal OtfUpdateCache Cache => _implementation.Cache;

        /// <summary>
        /// Created once in the constructor and never replaced; every public and protected call goes
        /// through it.
        /// </summary>
        private ZenlatorRestServiceImplementation _implementation;

        public RestServiceBase()
        {
            // Passing this gives the implementation its way back to ApiUrl, Token and
            // OnRequestWillPerform, none of which is read until a request is made.
            _implementation = new ZenlatorRestServiceImplementation(this);
        }

        // Public methods

        public void GetAssets(Action<Asset[], RestError> onResponse)
        {
            _implementation.GetAssets(onResponse);
        }

        public void GetAssetData(string assetOid, Action<Asset, RestError> onResponse)
        {
            _implementation.GetAssetData(assetOid, onResponse);
        }

        public void GetProjects(Action<Project[], RestError> onResponse, bool withDatasheets = false)
        {
            _implementation.GetProjects(onResponse, withDatasheets);
        }

        public void GetTargets(string projectOid, Action<Target[], RestError> onResponse, bool withDatasheets = false)
        {
            _implementation.GetTargets(projectOid, onResponse, withDatasheets);
        }

        public void GetTarget(string targetOid, Action<Target, RestError> onResponse)
        {
            _implementation.GetTarget(targetOid, onResponse);
        }

        public void GetMap(string mapOid, Action<Map, RestError> onResponse)
        {
            _implementation.GetMap(mapOid, onResponse);
        }

        public void GetDatasheet(string datasheetOid, Action<Datasheet, RestError> onResponse)
        {
            _implementation.GetDatasheet(datasheetOid, onResponse);
        }

        public void GetTargetDatasheets(string targetOid, Action<List<Datasheet>, RestError> onResponse)
        {
            _implementation.GetTargetDatasheets(targetOid, onResponse);
        }

        public void GetTargetElementDatasheets(string targetOid, string elementOid, Action<List<Datasheet>, RestError> onResponse)
        {
            _implementation.GetTargetElementDatasheets(targetOid, elementOid, onResponse);
        }

        public void GetUserDatasheets(Action<List<Datasheet>, RestError> onResponse)
        {
            _implementation.GetUserDatasheets(onResponse);
        }

        /// <summary>
        /// Issues the same users/plan request as GetUserPlanProtected, reachable from inside the
        /// assembly; the callback also receives the response headers.
        /// </summary>
        internal void GetUserPlanInternal(Action<UserAccountChange, Dictionary<string, string>, RestError> onResponse)
        {
            _implementation.GetUserPlan(onResponse);
        }

        protected void GetUserPlanProtected(Action<UserAccountChange, Dictionary<string, string>, RestError> onResponse)
        {
            _implementation.GetUserPlan(onResponse);
        }

        public void GetProjectOtf(Project project, Action<string> onDownloaded)
        {
            _implementation.GetProjectOtf(project, onDownloaded);
        }

        public void PutTargetElement(string targetOid, Element element, Action<Element, RestError> onResponse)
        {
            _implementation.PutTargetElement(targetOid, element, onResponse);
        }

        /// <summary>
        /// The callback reports success only as a bool, so any network, parsing or HTTP error
        /// becomes false.
        /// </summary>
        public void DeleteTargetElement(string targetOid, string elementOid, Action<bool> onResponse)
        {
            _implementation.DeleteTargetElement(targetOid, elementOid, onResponse);
        }

        public void SearchQR(Project project, string search, Action<string[], RestError> onResponse)
        {
            _implementation.SearchQR(project, search, onResponse);
        }

        // Protected methods

        protected void RestCall<R>(string baseUrl, string endpoint, string method, object jsonSerializableBody, Action<R, RestError> onResponse) where R : class
        {
            // Lets subclasses reach a server other than ApiUrl; no token is added here, so the
            // endpoint must carry any query it needs.
            _implementation.RestCall<R>(baseUrl, endpoint, method, jsonSerializableBody, onResponse);
        }

        protected void RestCall<R>(string endpoint, string method, object jsonSerializableBody, Action<R, RestError> onResponse) where R : class
        {
            _implementation.RestCall<R>(endpoint, method, jsonSerializableBody, onResponse);
        }

        /// <summary>
        /// Runs after Content-Type is set and just before sending, so an override can add or
        /// replace headers. An override that does not call base drops the App header carrying
        /// Application.identifier.
        /// </summary>
        protected virtual void OnRequestWillPerform(UnityWebRequest request)
        {
            request.SetRequestHeader("App", Application.identifier);
        }

        private class ZenlatorRestServiceImplementation
        {
            /// <summary>
            /// Back-reference to the owning service, read for ApiUrl, Token and the header hook
            /// each time a request is built.
            /// </summary>
            private RestServiceBase _instance;

            internal OtfUpdateCache Cache { get; set; } = new OtfUpdateCache();

            private string Token => _instance.Token;

            public ZenlatorRestServiceImplementation(RestServiceBase instance)
            {
                _instance = instance;
            }

            // Public methods

            public void GetAssets(Action<Asset[], RestError> onResponse)
            {
                // Every endpoint below is relative and carries the token as a query parameter. IDs
                // are inserted as given, so they must already be valid in a URL path.
                RestCall<Asset[]>($"assets?token={Token}", "GET", null, onResponse);
            }

            public void GetAssetData(string assetOid, Action<Asset, RestError> onResponse)
            {
                RestCall<Asset>($"assets/{assetOid}/data?token={Token}", "GET", null, onResponse);
            }

            public void GetProjects(Action<Project[], RestError> onResponse, bool withDatasheets = false)
            {
                // Writes lowercase true or false explicitly because bool.ToString would give True
                // or False.
                RestCall<Project[]>($"projects?token={Token}&withDatasheets={(withDatasheets ? "true" : "false")}", "GET", null, onResponse);
            }

            public void GetTargets(string projectOid, Action<Target[], RestError> onResponse, bool withDatasheets = false)
            {
                RestCall<Target[]>($"targets?projectOid={projectOid}&token={Token}&withDatasheets=" + (withDatasheets ? "true" : "false"), "GET", null, onResponse);
            }

            public void GetTarget(string targetOid, Action<Target, RestError> onResponse)
            {
                RestCall<Target>($"targets/{targetOid}?token={Token}", "GET", null, onResponse);
            }

            public void GetMap(string mapOid, Action<Map, RestError> onResponse)
            {
                RestCall<Map>($"maps/{mapOid}?token={Token}", "GET", null, onResponse);
            }


            public void GetDatasheet(string datasheetOid, Action<Datasheet, RestError> onResponse)
            {
                RestCall<Datasheet>($"datasheets/{datasheetOid}?token={Token}", "GET", null, onResponse);
            }

            public void GetTargetDatasheets(string targetOid, Action<List<Datasheet>, RestError> onResponse)
            {
                RestCall<List<Datasheet>>($"targets/{targetOid}/datasheet?token={Token}", "GET", null, onResponse);
            }

            public void GetTargetElementDatasheets(string targetOid, string elementOid, Action<List<Datasheet>, RestError> onResponse)
            {
                RestCall<List<Datasheet>>($"targets/{targetOid}/elements/{elementOid}/datasheet?token={Token}", "GET", null, onResponse);
            }

            public void GetUserDatasheets(Action<List<Datasheet>, RestError> onResponse)
            {
                RestCall<List<Datasheet>>($"users/datasheets?token={Token}", "GET", null, onResponse);
            }

            public void GetUserPlan(Action<UserAccountChange, Dictionary<string, string>, RestError> onResponse)
            {
                // Passing a three-argument callback selects the RestCall overload that also hands
                // back the response headers.
                RestCall<UserAccountChange>($"users/plan?token={Token}", "GET", null, onResponse);
            }

            public void GetProjectOtf(Project project, Action<string> onDownloaded)
            {
                Cache.GetProjectOtf(project, onDownloaded);
            }

            public void PutTargetElement(string targetOid, Element element, Action<Element, RestError> onResponse)
            {
                // The element supplies both its Oid for the path and the JSON body, so it must not
                // be null.
                RestCall<Element>($"targets/{targetOid}/elements/{element.Oid}?token={Token}", "PUT", element, onResponse);
            }

            public void DeleteTargetElement(string targetOid, string elementOid, Action<bool> onResponse)
            {
                // byte[] only satisfies the class constraint; the response data is discarded and
                // only whether an error arrived matters.
                RestCall<byte[]>($"targets/{targetOid}/elements/{elementOid}?token={Token}", "DELETE", null, (response, error) =>
                {
                    onResponse?.Invoke(error == null);
                });
            }

            // Internal methods

            internal void SearchQR(Project project, string search, Action<string[], RestError> onResponse)
            {
                // The search text is sent as a JSON object with a single qrcode field, serialized
                // later by SendRequest.
                RestCall<string[]>($"projects/{project.Oid}/search?token={Token}",
                                   "POST",
                                   new Dictionary<string, string> { ["qrcode"] = search },
                                   onResponse);
            }

            // Protected methods

            public void RestCall<R>(string baseUrl, string endpoint, string method, object jsonSerializableBody, Action<R, RestError> onResponse) where R : class
            {
                // Trimming both sides before joining leaves exactly one slash between base and
                // endpoint: base a/ and endpoint /assets?token=t give a/assets?token=t. The
                // adapter callback drops the headers for callers that do not take them.
                Scheduler.Instance.PostCoroutine(SendRequest<R>($"{baseUrl.TrimEnd('/')}/{endpoint.TrimStart('/')}",
                                                                method,
                                                                jsonSerializableBody,
                                                                (R data, Dictionary<string, string> headers, RestError error) =>
                {
                    onResponse.Invoke(data, error);
                }));
            }

            public void RestCall<R>(string baseUrl, string endpoint, string method, object jsonSerializableBody, Action<R, Dictionary<string, string>, RestError> onResponse) where R : class
            {
                Scheduler.Instance.PostCoroutine(SendRequest<R>($"{baseUrl.TrimEnd('/')}/{endpoint.TrimStart('/')}",
                                                                method,
                                                                jsonSerializableBody,
                                                                onResponse));
            }

            public void RestCall<R>(string endpoint, string method, object jsonSerializableBody, Action<R, RestError> onResponse) where R : class
            {
                // ApiUrl is read here, at call time, so a subclass may compute it dynamically.
                RestCall($"{_instance.ApiUrl}", endpoint, method, jsonSerializableBody, onResponse);
            }

            public void RestCall<R>(string endpoint, string method, object jsonSerializableBody, Action<R, Dictionary<string, string>, RestError> onResponse) where R : class
            {
                RestCall($"{_instance.ApiUrl}", endpoint, method, jsonSerializableBody, onResponse);
            }

            private IEnumerator SendRequest<R>(string endpoint, string type, object payload, Action<R, Dictionary<string, string>, RestError> onResponse) where R : class
            {
                // Logs only the part before the first '?', keeping the query string and its token
                // out of the log.
                Debug.Log("Sending request: " + endpoint.Split('?')[0]);

                var request = new UnityWebRequest(endpoint, type);
                
                // Without a payload no upload handler is attached and the request has no body, as
                // for the GET and DELETE calls.
                if (payload != null)
                {
                    // LitJson serializes the payload, for example the SearchQR dictionary becomes
                    // a JSON object with one qrcode field, and the text is sent as UTF-8 bytes.
                    var data = Encoding.UTF8.GetBytes(JsonMapper.ToJson(payload).ToCharArray());
                    request.uploadHandler = new UploadHandlerRaw(data);
                }

                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");
                // The subclass hook runs after the default Content-Type is set, so it can replace
                // it or add headers before the request leaves.
                _instance.OnRequestWillPerform(request);
                // Suspends the coroutine until UnityWebRequest finishes, whether with success or
                // with an error.
                yield return request.SendWebRequest();

                // A network failure has no body to parse, so the callback gets only a RestError
                // whose Code stays 0.
                if (request.isNetworkError)
                {
                    onResponse.Invoke(null, null, new RestError("Network error"));
                }
                else
                {
                    // HTTP errors still carry a body, so it is decoded and parsed exactly as a
                    // success would be.
                    var jsonText = Encoding.UTF8.GetString(request.downloadHandler.data);
                    Debug.Log("Server response: " + jsonText);

                    ResponseWrapper<R> wrapper = null;
                    try
                    {
                        // Every response is expected as an envelope of code, status, data and
                        // messages; only data and messages are passed on. A body that maps to
                        // null, such as a JSON null, is an envelope with neither.
                        wrapper = JsonMapper.ToObject<ResponseWrapper<R>>(jsonText) ?? new ResponseWrapper<R> { messages = new string[0] };
                    }
                    catch (JsonException e)
                    {
                        // A body that cannot map to the envelope reports 422 with the parser
                        // message. Because wrapper stays null, the finally block adds no second
                        // callback.
                        onResponse.Invoke(null, request.GetResponseHeaders(), new RestError(422, new string[] { e.Message }));
                    }
                    finally
                    {
                        // wrapper is null only after the JsonException branch, so this block
                        // delivers every response that parsed.
                        if (wrapper != null)
                        {
                            // For 4xx and 5xx responses the envelope's data and messages are still
                            // passed on, with the HTTP status as the code; a 404 whose messages
                            // hold one string gives RestError(404, that one-element array).
                            if (request.isHttpError)
                            {
                                onResponse.Invoke(wrapper.data, request.GetResponseHeaders(), new RestError(request.responseCode, wrapper.messages));
                            }
                            else
                            {
                                onResponse.Invoke(wrapper.data, request.GetResponseHeaders(), null);
                            }
                        }
                    }
                }

                // Releases the request once the callback on the path taken has run.
                request.Dispose();
            }

            /// <summary>
            /// Public fields let LitJson map the envelope by name; code and status are filled in
            /// but never read.
            /// </summary>
            private class ResponseWrapper<R> where R : class
            {
                public int code;
                public string status;
                public R data;
                public string[] messages;
            }
        }
    }

    /// <summary>
    /// In SendRequest, Code is the HTTP status for HTTP errors, 422 for parse failures and 0 for
    /// network errors, because the message-only constructors leave it unset.
    /// </summary>
    public class RestError
    {
        public long Code { get; private set; }
        public string[] Messages { get; private set; }

        public RestError(long code, string[] messages)
        {
            Code = code;
            Messages = messages;
        }

        public RestError(string[] messages)
        {
            Messages = messages;
        }

        public RestError(string message)
        {
            Messages = new string[] { message };
        }
    }
}
