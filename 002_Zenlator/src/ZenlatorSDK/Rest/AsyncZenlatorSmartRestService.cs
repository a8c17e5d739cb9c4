/*
 * Each public method creates a TaskCompletionSource, passes the underlying service a callback
 * built by CapturePromise, and awaits the task until that callback settles it. If the callback
 * never runs, the await never completes.
 */
using System;
using System.Threading.Tasks;
using QuanoNix.Model;
using QuanoNix.Service;
using QuanoNix.Util;

namespace ZenlatorSDK.Rest
{

    /// <summary>
    /// Wraps the callback-style ZenlatorSmartRestService calls as awaitable tasks, so an awaiting
    /// caller receives the data or a thrown exception.
    /// </summary>
    public class AsyncZenlatorSmartRestService : SingletonBase<AsyncZenlatorSmartRestService>
    {
        public async Task<Project[]> GetProjects()
        {
            var promise = new TaskCompletionSource<Project[]>();
            ZenlatorSmartRestService.Instance.GetProjects(CapturePromise(promise), false);
            return await promise.Task;
        }

        public async Task<Target[]> GetTargets(string projectOid)
        {
            var promise = new TaskCompletionSource<Target[]>();
            ZenlatorSmartRestService.Instance.GetTargets(projectOid, CapturePromise(promise), false);
            return await promise.Task;
        }
        
        /// <summary>
        /// A non-null error faults the task with a message like "RestError 404: a, b". Otherwise
        /// the task gets data as it is, which may be null. TrySet ignores any later call of the
        /// same callback instead of throwing.
        /// </summary>
        private Action<T, RestError> CapturePromise<T>(TaskCompletionSource<T> promise)
        {
            return (T data, RestError error) =>
            {
                if (error != null)
                {
                    promise.TrySetException(new Exception($"RestError {error.Code}: {string.Join(", ", error.Messages)}"));
                }
                else
                {
                    promise.TrySetResult(data);
                }
            };
        }
    
    }
}
