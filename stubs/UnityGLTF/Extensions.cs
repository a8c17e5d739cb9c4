// Stand-in for UnityGLTF.Extensions: glTF math values to engine values, copied as they are ("Raw": no axis or color-space change).
namespace UnityGLTF.Extensions
{
    public static class SchemaExtensions
    {
        public static UnityEngine.Color ToUnityColorRaw(this GLTF.Math.Color color)
            => new UnityEngine.Color(color.R, color.G, color.B, color.A);

        public static UnityEngine.Vector2 ToUnityVector2Raw(this GLTF.Math.Vector2 vector)
            => new UnityEngine.Vector2(vector.X, vector.Y);

        public static UnityEngine.Vector3 ToUnityVector3Raw(this GLTF.Math.Vector3 vector)
            => new UnityEngine.Vector3(vector.X, vector.Y, vector.Z);
    }
}
