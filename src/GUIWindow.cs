using System.Collections;
using UnityEngine;

// Fades a canvas in and out through its CanvasGroup (the loading and saving canvases).
public class GUIWindow : MonoBehaviour
{
    public float fadeTime = 0.25f;

    public void Open()
    {
        StopAllCoroutines();
        GetComponent<Canvas>().enabled = true;
        StartCoroutine(Fade(1f));
    }

    public void Close()
    {
        StopAllCoroutines();
        StartCoroutine(Fade(0f));
    }

    IEnumerator Fade(float alpha)
    {
        CanvasGroup group = GetComponent<CanvasGroup>();
        // Unscaled, so it also fades while the game is paused.
        while (group.alpha != alpha)
        {
            float step = Time.unscaledDeltaTime / fadeTime;
            group.alpha = alpha > group.alpha ? Mathf.Min(alpha, group.alpha + step) : Mathf.Max(alpha, group.alpha - step);
            yield return null;
        }

        if (alpha == 0f)
            GetComponent<Canvas>().enabled = false;
    }
}
