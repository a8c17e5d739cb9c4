using QuanoNix.Service;
using UnityEngine;

namespace QuanoNix.Util
{
    /// <summary>
    /// Helpers on engine objects used by the loaders, events and actions.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Depth-first search of the descendants (not the transform itself) for one with the
        /// given name; null when none matches.
        /// </summary>
        public static Transform FindDeep(this Transform parent, string name)
        {
            foreach (Transform child in parent)
            {
                if (child.name == name)
                {
                    return child;
                }

                Transform found = child.FindDeep(name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The nearest object, this one or a parent, that holds the target's metadata.
        /// </summary>
        public static GameObject FindOwnerTargetObject(this GameObject obj)
        {
            return FindOwner<TargetMetaData>(obj);
        }

        /// <summary>
        /// The nearest object, this one or a parent, that holds an element's metadata.
        /// </summary>
        public static GameObject FindOwnerElementObject(this GameObject obj)
        {
            return FindOwner<ElementMetaData>(obj);
        }

        /// <summary>
        /// Sets the blend state of a Standard-shader material: keywords, blend factors, depth
        /// writes and render queue, as the shader's own editor does for each mode.
        /// </summary>
        public static void ChangeRenderMode(this Material material, ShaderUtils.BlendMode mode)
        {
            // Engine blend factors: Zero = 0, One = 1, SrcAlpha = 5, OneMinusSrcAlpha = 10.
            bool blended = mode == ShaderUtils.BlendMode.Fade || mode == ShaderUtils.BlendMode.Transparent;
            material.SetFloat("_Mode", (float)mode);
            material.SetInt("_SrcBlend", mode == ShaderUtils.BlendMode.Fade ? 5 : 1);
            material.SetInt("_DstBlend", blended ? 10 : 0);
            material.SetInt("_ZWrite", blended ? 0 : 1);
            SetKeyword(material, "_ALPHATEST_ON", mode == ShaderUtils.BlendMode.Cutout);
            SetKeyword(material, "_ALPHABLEND_ON", mode == ShaderUtils.BlendMode.Fade);
            SetKeyword(material, "_ALPHAPREMULTIPLY_ON", mode == ShaderUtils.BlendMode.Transparent);
            // Render queues: Geometry = 2000, AlphaTest = 2450, Transparent = 3000.
            material.renderQueue = blended ? 3000 : mode == ShaderUtils.BlendMode.Cutout ? 2450 : 2000;
        }

        private static GameObject FindOwner<T>(GameObject obj) where T : Component
        {
            for (Transform t = obj.transform; t != null; t = t.parent)
            {
                if (t.GetComponent<T>() != null)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static void SetKeyword(Material material, string keyword, bool enabled)
        {
            if (enabled)
            {
                material.EnableKeyword(keyword);
            }
            else
            {
                material.DisableKeyword(keyword);
            }
        }
    }
}
