/*
 * Looks up shaders by name when its component awakes, creates one new material for three of them,
 * and publishes both through static properties. Until some instance has awoken they are null, and
 * each later Awake replaces them with fresh lookups and materials.
 */
namespace lemon
{
    using UnityEngine;

    public class ShaderUtils : MonoBehaviour
    {
        public static Shader diffuse { get; private set; }
        public static Shader transparentDiffuse { get; private set; }
        public static Shader unlit { get; private set; }
        public static Shader background { get; private set; }

        public static Material diffuseMaterial { get; private set; }
        public static Material transparentDiffuseMaterial { get; private set; }
        public static Material unlitMaterial { get; private set; }

        public void Awake()
        {
            Init();      
        }

        void Init()
        {
            diffuse = Shader.Find("Legacy Shaders/Diffuse");
            transparentDiffuse = Shader.Find("Legacy Shaders/Transparent/Diffuse");
            unlit = Shader.Find("Unlit/Texture");
            background = Shader.Find("FlatHeroes/BackgroundGradient");

            diffuseMaterial = new Material(diffuse);
            transparentDiffuseMaterial = new Material(transparentDiffuse);
            unlitMaterial = new Material(unlit);
        }
    }
}
