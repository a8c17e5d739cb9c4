namespace QuanoNix.Util
{
    /// <summary>
    /// Shader settings shared by the loaders; see Extensions.ChangeRenderMode.
    /// </summary>
    public static class ShaderUtils
    {
        /// <summary>
        /// Rendering modes of the engine's Standard shader, in the order of its _Mode property.
        /// </summary>
        public enum BlendMode
        {
            Opaque,
            Cutout,
            Fade,
            Transparent
        }
    }
}
