// Stand-in for the engine's ScriptableObject: a data asset outside the scene (SpatialAnchorConfig derives from it).
namespace UnityEngine
{
    public class ScriptableObject : Object
    {
    }
}
