/*
 * On start, clones the main camera five times under pivot, turning each a further 60 degrees about
 * Y and removing its AudioListener.
 */
using UnityEngine;

public class test : MonoBehaviour
{
    public GameObject pivot;
    // Use this for initialization
    void Start()
    {

        Camera mainCamera = Camera.main;

        for (int i = 1; i < 6; i++)
        {
            GameObject copy = Object.Instantiate(mainCamera.gameObject);
            copy.transform.SetParent(pivot.transform, false);
            copy.transform.rotation = Quaternion.Euler(0, i * 60, 0);
            // Copy i's viewport begins at 0.16*i of the screen width; copy 5 spans 0.80 to 0.96.
            copy.GetComponent<Camera>().rect = new Rect(0.16f * i, 0, 0.16f, 1);
            Object.Destroy(copy.GetComponent<AudioListener>());
        }
    }

    // Update is called once per frame
    void Update()
    {
    }
}
