// Stand-in for the engine's rendering types (nothing is drawn): Renderer with a per-renderer
// Material, MeshRenderer, SpriteRenderer, Material (colour properties), Sprite, Shader
// global colours and Gizmos.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Renderer : Component
    {
        public Material sharedMaterial;

        [System.NonSerialized] private Material own;

        /// <summary>This renderer's own material: made from the shared one on first use, as the engine does.</summary>
        public Material material
        {
            get
            {
                if (own == null || sharedMaterial != own)
                {
                    own = sharedMaterial != null ? new Material(sharedMaterial) : Material.CreateBlank("Default-Material");
                    own.name = (sharedMaterial != null ? sharedMaterial.name : "Default-Material") + " (Instance)";
                    sharedMaterial = own;
                }
                return own;
            }
            set { sharedMaterial = value; own = null; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Material(Material source)
        {
            name = source.name;
            colors = new Dictionary<string, Color>(source.colors);
        }

        private Material(string name)
        {
            this.name = name;
        }

        internal static Material CreateBlank(string name) => new Material(name);

        public Color color
        {
            get => GetColor("_Color");
            set => SetColor("_Color", value);
        }

        public Color GetColor(string propertyName) => colors.TryGetValue(propertyName, out Color c) ? c : Color.white;

        public void SetColor(string propertyName, Color value) => colors[propertyName] = value;
    }

    public sealed class Sprite : Object
    {
        private Sprite(string name)
        {
            this.name = name;
        }

        internal static Sprite CreateBlank(string name) => new Sprite(name);
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Color> globalColors = new Dictionary<string, Color>();

        private Shader()
        {
        }

        public static void SetGlobalColor(string name, Color value) => globalColors[name] = value;

        public static Color GetGlobalColor(string name) => globalColors.TryGetValue(name, out Color c) ? c : new Color(0, 0, 0, 0);
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }
}
