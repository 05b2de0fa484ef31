/*
 * Static access point for shared shaders, materials and the device identifier. Shader properties
 * look the shader up by name on every access. Each material property instead builds its Material
 * once on first use and caches it in a static field, so all callers share the same instance and
 * see any changes made to it.
 */
using UnityEngine;
using Belvatix.Global;

namespace ValbeZo
{

    public class PsGameResources
    {

        static Material _materialDefault = null;
        public static string deviceUniqueIdentifier { get { return SystemInfo.deviceUniqueIdentifier; } }


        /// <summary>
        /// Shader.Find runs on each get with no caching, and Unity returns null for a name it
        /// cannot find.
        /// </summary>
        public static Shader ShaderDefault { get { return Shader.Find("Sprites/Default"); } }
        public static Shader ShaderGrayscale { get { return Shader.Find("Custom/Greyscale"); } }
        public static Shader ShaderUIGrayscale { get { return Shader.Find("UI/DefaultGrayscale"); } }
        public static Shader ShaderCutoff { get { return Shader.Find("Custom/Cutoff"); } }
        public static Shader ShaderShade { get { return Shader.Find("Custom/Shade"); } }

        /// <summary>
        /// Lazy creation: the first get builds the material from ShaderDefault, and later gets
        /// return that same object. The other material properties follow this pattern.
        /// </summary>
        public static Material MaterialDefault {
            get {
                if (_materialDefault == null)
                {
                    _materialDefault = new Material(ShaderDefault);
                }
                return _materialDefault;
            }
        }
        static Material _materialShade = null;
        public static Material MaterialShade
        {
            get
            {
                if (_materialShade == null)
                {
                    _materialShade = new Material(ShaderShade);
                }
                return _materialShade;
            }
        }

        static Material _materialGrayscale = null;
        public static Material MaterialGrayscale
        {
            get
            {
                if (_materialGrayscale == null)
                {
                    _materialGrayscale = new Material(ShaderGrayscale);
                }
                return _materialGrayscale;
            }
        }

        static Material _materialUIGrayscale = null;
        public static Material MaterialUIGrayscale
        {
            get
            {
                if (_materialUIGrayscale == null)
                {
                    _materialUIGrayscale = new Material(ShaderUIGrayscale);
                }
                return _materialUIGrayscale;
            }
        }
    }

}
