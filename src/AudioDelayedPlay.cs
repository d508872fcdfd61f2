using UnityEngine;

/// <summary>
/// Starts the clip after delay seconds once the object starts.
/// </summary>
[RequireComponent (typeof (AudioSource))]
public class AudioDelayedPlay : MonoBehaviour
{
    public float delay = 1f;

    // Start is called before the first frame update
    void Start()
    {
        GetComponent<AudioSource>().PlayDelayed(delay);
    }
}
