namespace QuanoNix.Util
{
    /// <summary>
    /// Plain singleton, created on first use.
    /// </summary>
    public class SingletonBase<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance => _instance ?? (_instance = new T());
    }
}
