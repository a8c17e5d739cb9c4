using UnityEngine;

namespace Zenlator.MobileSDK
{
    /// <summary>
    /// Marks the place where a target's content is loaded: the content hangs from its transform.
    /// </summary>
    public class SpawnPoint : MonoBehaviour
    {
    }
}
