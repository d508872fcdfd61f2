/*
 * Persistent singleton that plays interface sounds through its AudioSource. Play spawns the
 * GameSettings prefab when no instance exists. The first instance's Awake registers itself and
 * survives scene loads, and later instances destroy themselves. Play relies on the spawned
 * object's Awake running during Instantiate, so Instance is set before PlaySound is called.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class GUIAudio : MonoBehaviour {
    [EnumList(typeof(GUIAudioKey))]
    public AudioClip[] sounds;

    AudioSource audio;

    static GUIAudio singleton;

    void Awake() {
        if (singleton == null) {
            singleton = this;
            DontDestroyOnLoad(gameObject);
        }
        else {
            Destroy(gameObject);
        }

        AwakeContinued();
    }

    static void SpawnInstance() {
        GameObject prefab = GameSettings.Instance.guiAudioPrefab;
        GameObject go = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        go.name = "GUIAudio";
    }

    public static GUIAudio Instance {
        get {
            return singleton;
        }
    }

    void AwakeContinued() {
        audio = GetComponent<AudioSource>();
        DontDestroyOnLoad(gameObject);
    }

    public void PlaySound(GUIAudioKey key) {
        // The clip array is indexed by the enum's integer value, so its order must match
        // GUIAudioKey.
        AudioClip clip = sounds[(int)key];
        audio.PlayOneShot(clip);
    }

    public static void Play(GUIAudioKey key) {
        if (Instance == null) {
            SpawnInstance();
        }

        Instance.PlaySound(key);
    }
}
