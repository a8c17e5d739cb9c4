using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Component that keeps the model object a scene object was built from.
    /// </summary>
    public class MetaData<T> : MonoBehaviour
    {
        public T Data { get; set; }
    }
}
