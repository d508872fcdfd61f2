/*
 * Holds a target pixel size, 32 by default; Start does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PixelPerfectText : MonoBehaviour
{
    public int targetPixels = 32;

    void Start()
    {
    }
}
