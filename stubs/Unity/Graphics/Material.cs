// Stand-in for the Unity engine: Material and Shader; a material keeps its shader, colour, texture and named properties.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object
    {
        private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
            properties["_Color"] = Color.white;
            properties["_MainTex"] = null;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (KeyValuePair<string, object> p in source.properties)
            {
                properties[p.Key] = p.Value;
            }
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor("_Color"); }
            set { SetColor("_Color", value); }
        }

        public Texture mainTexture
        {
            get { return properties.TryGetValue("_MainTex", out object t) ? t as Texture : null; }
            set { properties["_MainTex"] = value; }
        }

        /// <summary>
        /// This stub reports only names stored on this material (the constructor from a shader puts
        /// in _Color and _MainTex, and SetColor adds any name), while Unity answers from the
        /// shader's declared properties.
        /// </summary>
        public bool HasProperty(string name)
        {
            return properties.ContainsKey(name);
        }

        public void SetColor(string name, Color value)
        {
            properties[name] = value;
        }

        private Color GetColor(string name)
        {
            return properties.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, Shader> byName = new Dictionary<string, Shader>();

        private Shader(string name)
        {
            this.name = name;
        }

        // Gives the one shader of that name (every name is known: nothing is drawn).
        public static Shader Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (!byName.TryGetValue(name, out Shader shader) || shader == null)
            {
                shader = new Shader(name);
                byName[name] = shader;
            }
            return shader;
        }
    }
}
