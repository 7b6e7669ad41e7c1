// Stand-in for the Unity engine: Renderer, SpriteRenderer, SpriteMask, MeshRenderer, MeshFilter and Mesh; they keep what is set, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private bool enabledFlag = true;
        private Material materialValue;
        // The instance id of the renderer the current material was copied for (0: shared); a clone has another id.
        private int materialOwnerId;

        public bool enabled
        {
            get { return enabledFlag; }
            set { enabledFlag = value; }
        }

        // As Unity: reading `material` gives this renderer its own copy of the shared material, once.
        public Material material
        {
            get
            {
                if (materialValue != null && materialOwnerId != GetInstanceID())
                {
                    Material own = new Material(materialValue);
                    own.name = materialValue.name + " (Instance)";
                    materialValue = own;
                    materialOwnerId = GetInstanceID();
                }
                return materialValue;
            }
            set
            {
                materialValue = value;
                materialOwnerId = 0;
            }
        }

        public Material sharedMaterial
        {
            get { return materialValue; }
            set
            {
                materialValue = value;
                materialOwnerId = 0;
            }
        }

        public int sortingOrder { get; set; }

        public string sortingLayerName
        {
            get { return SortingLayers.IDToName(sortingLayerID); }
            set { sortingLayerID = SortingLayers.NameToID(value); }
        }

        public int sortingLayerID { get; set; }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;
    }

    // Sorting layers by name; the first use of a name gives it the next id ("Default" is 0).
    internal static class SortingLayers
    {
        private static readonly List<string> names = new List<string> { "Default" };

        /// <summary>
        /// An unknown name is added here as a new layer and its list position is the id; in Unity
        /// sorting layers come from the project settings and their ids are not positions.
        /// </summary>
        internal static int NameToID(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return 0;
            }
            int index = names.IndexOf(name);
            if (index < 0)
            {
                names.Add(name);
                index = names.Count - 1;
            }
            return index;
        }

        internal static string IDToName(int id)
        {
            return id >= 0 && id < names.Count ? names[id] : "";
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2,
    }

    public sealed class SpriteRenderer : Renderer
    {
        private Sprite spriteValue;
        private Vector2 sizeValue;

        public Sprite sprite
        {
            get { return spriteValue; }
            set
            {
                spriteValue = value;
                if (value != null && drawMode == SpriteDrawMode.Simple)
                {
                    sizeValue = new Vector2(value.rect.width / value.pixelsPerUnit, value.rect.height / value.pixelsPerUnit);
                }
            }
        }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public SpriteDrawMode drawMode { get; set; }

        // In Simple mode the sprite's own size in world units; set for Sliced and Tiled.
        public Vector2 size
        {
            get { return sizeValue; }
            set { sizeValue = value; }
        }

        public SpriteMaskInteraction maskInteraction { get; set; }
    }

    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh { get; set; }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// The array is stored and returned as the same reference, so later edits to it show
        /// through; Unity's Mesh copies the array on each get and set.
        /// </summary>
        public Vector3[] vertices { get; set; } = new Vector3[0];

        public int[] triangles { get; set; } = new int[0];

        public Color[] colors { get; set; } = new Color[0];

        private Bounds bounds;

        public void Clear()
        {
            vertices = new Vector3[0];
            triangles = new int[0];
            colors = new Color[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            Vector3[] v = vertices;
            if (v == null || v.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(v[0], Vector3.zero);
            for (int i = 1; i < v.Length; i++)
            {
                b.Encapsulate(v[i]);
            }
            bounds = b;
        }
    }
}
