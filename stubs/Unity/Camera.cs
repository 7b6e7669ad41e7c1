// Stand-in for the Unity engine: Camera, an orthographic view (as the game's) with a plain screen/world mapping.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> cameras = new List<Camera>();

        public float orthographicSize = 5f;

        internal override void AttachTo(GameObject go)
        {
            base.AttachTo(go);
            cameras.Add(this);
        }

        internal override void DestroyInternal()
        {
            cameras.Remove(this);
            base.DestroyInternal();
        }

        // The first enabled camera on an active object tagged "MainCamera", as Unity picks it; null when none.
        public static Camera main
        {
            get
            {
                foreach (Camera c in cameras)
                {
                    if (!c.isDestroyed && c.isActiveAndEnabled && c.gameObject.CompareTag("MainCamera"))
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Read-only here and always Screen.width over Screen.height, whereas Unity also lets a
        /// script set aspect.
        /// </summary>
        public float aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            float halfH = orthographicSize;
            float halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x * 2f - 1f) * halfW, (position.y * 2f - 1f) * halfH, position.z);
            Transform t = transform;
            return t.position + t.rotation * local;
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }

        // The point's pixel on the screen, and its distance in front of the camera (ScreenToWorldPoint undoes it).
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 local = Quaternion.Inverse(t.rotation) * (position - t.position);
            float halfH = orthographicSize;
            float halfW = halfH * aspect;
            return new Vector3((local.x / halfW + 1f) * 0.5f * Screen.width, (local.y / halfH + 1f) * 0.5f * Screen.height, local.z);
        }
    }
}
