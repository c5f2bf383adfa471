// Stand-in for Unity: Camera, a perspective projection computed for real from the camera's transform,
// its vertical field of view and the screen size (Screen.width/height); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        const float NearClipPlane = 0.3f;
        static readonly List<Camera> all = new List<Camera>();

        internal Camera()
        {
            all.Add(this);
        }

        /// <summary>The first enabled camera tagged "MainCamera" on an active object in a loaded scene.</summary>
        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                foreach (var c in all)
                {
                    if (c.isActiveAndEnabled && c.owner.sceneData != null && c.owner.sceneData.IsLoaded && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;

        public RenderTexture targetTexture { get; set; }

        public void Render()
        {
        }

        /// <summary>x and y from 0 to 1 across the view, z the distance in front of the camera.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var t = transform;
            var v = Quaternion.Inverse(t.rotation) * (position - t.position);
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector3(0.5f + 0.5f * v.x / (v.z * tan * Aspect), 0.5f + 0.5f * v.y / (v.z * tan), v.z);
        }

        /// <summary>In pixels from the bottom left, z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        /// <summary>The ray from the near plane through the screen point (in pixels).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float tan = MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * tan * Aspect, (position.y / Screen.height * 2f - 1f) * tan, 1f);
            var t = transform;
            return new Ray(t.position + t.rotation * (local * NearClipPlane), t.rotation * local);
        }

        static float Aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }
    }
}
