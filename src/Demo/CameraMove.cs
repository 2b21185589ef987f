/*
 * Orbits the main camera around the world origin each frame, keeping it aimed there.
 */
using UnityEngine;
using VolumetricFogAndMist;

namespace VolumetricFogAndMist
{
    public class CameraMove : MonoBehaviour
    {

        void Update()
        {
            float amount = Time.deltaTime * 10;
            Camera.main.transform.RotateAround(Vector3.zero, Vector3.up, amount);
            Camera.main.transform.LookAt(new Vector3(0, 0, 0));
            // The pitch offset is 60·sin−45, so it swings between −105 and 15 degrees.
            Camera.main.transform.rotation *= Quaternion.Euler(Mathf.Sin(Time.time * 0.05f) * 60 - 45, 0, 0);
        }

    }
}
