// Stand-in for the Unity engine (UnityEngine): Camera, which converts between screen and world points; it
// draws nothing, but after each frame's LateUpdate the loop sends OnPostRender to its object's scripts.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A camera looking along its forward axis: orthographic (the 2D default here) or perspective with a
    /// 60 degree field of view.
    /// </summary>
    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public bool orthographic { get; set; } = true;

        /// <summary>
        /// Half the height of the view in world units.
        /// </summary>
        public float orthographicSize { get; set; } = 5f;

        /// <summary>
        /// Width over height: of the target texture or the screen unless set.
        /// </summary>
        public float aspect
        {
            get { return m_Aspect > 0f ? m_Aspect : pixelWidth / (float)Math.Max(1, pixelHeight); }
            set { m_Aspect = value; }
        }

        public RenderTexture targetTexture { get; set; }

        public int pixelWidth
        {
            get { return targetTexture != null ? targetTexture.width : Screen.width; }
        }

        public int pixelHeight
        {
            get { return targetTexture != null ? targetTexture.height : Screen.height; }
        }

        /// <summary>
        /// The first enabled camera tagged "MainCamera" on an active object.
        /// </summary>
        public static Camera main
        {
            get
            {
                foreach (Component c in EngineHost.components)
                    if (c is Camera cam && cam.isActiveAndEnabled && !cam.m_Destroyed && cam.CompareTag("MainCamera"))
                        return cam;
                return null;
            }
        }

        private float HalfHeight(float depth)
        {
            return orthographic ? orthographicSize : depth * (float)Math.Tan(Math.PI / 6);
        }

        /// <summary>
        /// A screen point (pixels, z = distance in front of the camera) to world space.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float halfH = HalfHeight(position.z), halfW = halfH * aspect;
            Vector3 local = new Vector3((position.x / pixelWidth * 2f - 1f) * halfW, (position.y / pixelHeight * 2f - 1f) * halfH, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>
        /// A world point to screen pixels, z = its distance in front of the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float halfH = HalfHeight(local.z), halfW = halfH * aspect;
            return new Vector3((local.x / halfW + 1f) * 0.5f * pixelWidth, (local.y / halfH + 1f) * 0.5f * pixelHeight, local.z);
        }
    }
}
