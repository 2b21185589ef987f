/*
 * Opens a given URL through the platform's default handler.
 */
using UnityEngine;

public class CreditScript : MonoBehaviour
{


    public void HyperLink(string url)
    {
        Application.OpenURL(url);
    }
}
