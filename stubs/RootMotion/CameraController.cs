// Stand-in for RootMotion's CameraController (Final IK / PuppetMaster demo camera) as modified by this game (canScrollToZoom, the MouseSensitivity setting): an orbit camera behind its target.
using System;
using UnityEngine;

namespace RootMotion
{
    /// <summary>
    /// Each LateUpdate puts this transform behind target: rotation from the x/y angles (turned by "Mouse X"/"Mouse Y" times
    /// the saved "MouseSensitivity" when rotateAlways or while the right mouse button is held), relative to rotationSpace if set; position =
    /// target.position + rotation * (offset - forward * distance). "Mouse ScrollWheel" zooms between minDistance and
    /// maxDistance when canScrollToZoom. lockCursor keeps the cursor locked and hidden.
    /// </summary>
    public class CameraController : MonoBehaviour
    {
        public Transform target;
        public Transform rotationSpace;
        public Vector3 offset = new Vector3(0f, 1.5f, 0.5f);
        public bool lockCursor;
        public bool rotateAlways = true;
        public float distance = 4f;
        public float minDistance = 1f;
        public float maxDistance = 10f;
        /// <summary>This game's addition: the mouse wheel zooms only when set.</summary>
        public bool canScrollToZoom;
        public float zoomSensitivity = 1f;
        public float rotationSensitivity = 3.5f;
        public float yMinLimit = -20f;
        public float yMaxLimit = 80f;

        [NonSerialized] bool m_AnglesRead;
        [NonSerialized] bool m_CursorLocked;

        /// <summary>The orbit angles (yaw, pitch) in degrees; read from the transform on the first LateUpdate. Settable (stand-in) so the host can turn the view.</summary>
        public float x { get; set; }
        public float y { get; set; }

        void Update()
        {
            if (lockCursor)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                m_CursorLocked = true;
            }
            else if (m_CursorLocked)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                m_CursorLocked = false;
            }
        }

        void LateUpdate()
        {
            if (!m_AnglesRead && x == 0f && y == 0f)
            {
                Vector3 angles = transform.eulerAngles;
                x = angles.y;
                y = angles.x > 180f ? angles.x - 360f : angles.x;
            }
            m_AnglesRead = true;

            if (rotateAlways || Input.GetMouseButton(1))
            {
                float sensitivity = rotationSensitivity * PlayerPrefs.GetFloat("MouseSensitivity", 1f); // this game's escape menu setting
                x += Input.GetAxis("Mouse X") * sensitivity;
                y = ClampAngle(y - Input.GetAxis("Mouse Y") * sensitivity, yMinLimit, yMaxLimit);
            }

            if (canScrollToZoom)
                distance = Mathf.Clamp(distance - Input.GetAxis("Mouse ScrollWheel") * zoomSensitivity, minDistance, maxDistance);

            if (target == null)
                return;

            Quaternion rotation = Quaternion.Euler(y, x, 0f);
            if (rotationSpace != null)
                rotation = rotationSpace.rotation * rotation;
            transform.rotation = rotation;
            transform.position = target.position + rotation * (offset - Vector3.forward * distance);
        }

        static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360f) angle += 360f;
            if (angle > 360f) angle -= 360f;
            return Mathf.Clamp(angle, min, max);
        }
    }
}
