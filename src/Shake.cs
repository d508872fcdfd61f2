using UnityEngine;

/// <summary>
/// Jitters this object's local position around where it rests, fading out over the shake's time.
/// A new shake replaces one still running.
/// </summary>
public class Shake : MonoBehaviour
{
    /// <summary>
    /// Used by DoEffect, which carries no magnitude; world units for a camera, pixels for UI.
    /// </summary>
    public float magnitude = 0.5f;

    Vector3 restPosition;
    float shakeTime;
    float timeLeft;
    float shakeMagnitude;

    void Awake()
    {
        restPosition = transform.localPosition;
    }

    public void OnShake(float time, float magnitude)
    {
        shakeTime = time;
        timeLeft = time;
        shakeMagnitude = magnitude;
    }

    /// <summary>
    /// Also sent as a message with the time, e.g. 3 s for the boss's last explosion.
    /// </summary>
    public void DoEffect(float time = 0.5f)
    {
        OnShake(time, magnitude);
    }

    void Update()
    {
        if (timeLeft <= 0)
        {
            return;
        }

        timeLeft -= Time.deltaTime;
        if (timeLeft <= 0)
        {
            transform.localPosition = restPosition;
            return;
        }

        // Linear falloff, e.g. half the magnitude halfway through.
        transform.localPosition = restPosition + Random.insideUnitSphere * shakeMagnitude * (timeLeft / shakeTime);
    }
}
