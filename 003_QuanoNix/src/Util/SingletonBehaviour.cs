using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Scene component reachable through a static Instance; null while the scene holds none.
    /// </summary>
    public class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T>
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                // A destroyed instance compares equal to null, so a new scene's component is found.
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }

        protected virtual void Awake()
        {
            _instance = (T)this;
        }
    }
}
