// Stand-in for UnityGLTF's AsyncCoroutineHelper and TaskExtensions: waiting for a Task from a coroutine.
using System.Collections;
using System.Threading.Tasks;

namespace UnityGLTF
{
    /// <summary>Only its type is used: callers pass null, and the importer needs no helper object.</summary>
    public class AsyncCoroutineHelper
    {
    }

    public static class TaskExtensions
    {
        /// <summary>Yields null each frame until the task ends, then rethrows the task's exception, if any.</summary>
        public static IEnumerator AsCoroutine(this Task task)
        {
            while (!task.IsCompleted)
            {
                yield return null;
            }
            task.GetAwaiter().GetResult();
        }
    }
}
