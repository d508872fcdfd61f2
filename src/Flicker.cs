using UnityEngine;

/// <summary>
/// Blinks an object's renderers on and off, switching every interval, for a while; they are
/// shown again at the end, or when the object is turned off or removed before that.
/// </summary>
public class Flicker : MonoBehaviour
{
    float interval;
    float timeLeft;
    float elapsed;

    public static void DoEffect(GameObject target, float interval, float time)
    {
        Flicker flicker = target.GetComponent<Flicker>();
        if (flicker == null)
        {
            flicker = target.AddComponent<Flicker>();
        }
        flicker.interval = interval;
        flicker.timeLeft = time;
        flicker.elapsed = 0;
    }

    void Update()
    {
        elapsed += Time.deltaTime;
        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0)
        {
            Destroy(this);
            return;
        }

        // Hidden during every second interval: with 0.5 s, off from 0.5 to 1, from 1.5 to 2, ...
        bool visible = Mathf.FloorToInt(elapsed / interval) % 2 == 0;
        SetVisible(visible);
    }

    void OnDisable()
    {
        SetVisible(true);
    }

    void SetVisible(bool visible)
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = visible;
        }
    }
}
