using QuanoNix.Util;
using UnityEngine;

namespace Zenlator.SDK.Android
{
    /// <summary>
    /// Facts about the Android system the app runs on, read once from Java.
    /// </summary>
    public class AndroidInfo : SingletonBase<AndroidInfo>
    {
        /// <summary>
        /// The API level (android.os.Build.VERSION.SDK_INT); 0 when there is no Android system.
        /// </summary>
        public int SDKInt { get; } = new AndroidJavaClass("android.os.Build$VERSION").GetStatic<int>("SDK_INT");
    }
}
