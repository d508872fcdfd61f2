/*
 * Plays game, menu and layered dynamic music through the AudioSources on its object, reached
 * through a static instance set in Awake. Source 0 carries menu, plain game or flight music,
 * source 1 combat music and source 2 transition clips. OnBeginMusic loads and starts the tracks;
 * OnDangerBegin and OnDangerEnd start the OnTransition coroutine toward track 1 or 0, which either
 * schedules a transition clip on the audio clock or cross-fades the two layers. The fadeOut flag
 * marks a fade or transition in progress and blocks new ones, and music stops once no players
 * remain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Audio;

[RequireComponent(typeof(AudioSource))]
public class Jukebox : MonoBehaviour {

	public AudioMixer mixer;
    public DynamicMusicTrack dynamicMusic;
	public List<AudioClip> gameMusic;
	public AudioClip menuMusic;
    public float fadeOutDelay = 2.5f;

	/// <summary>
	/// Collected in Awake; code indexes up to 2, so dynamic music needs at least three sources on
	/// this object.
	/// </summary>
	private AudioSource[] audioSources;
	private int currentGameMusicIndex = 0;
	private bool fadeOut = false;
	private AudioMixerGroup flightGroup, combatGroup, transitionGroup;
	private AudioSource currentFadeInSource;
    /// <summary>
    /// Records the last requested state so repeated begin or end calls do nothing; it is set even
    /// when there is no dynamic track.
    /// </summary>
    public bool inDanger = false;

	private static Jukebox singleton;

	/// <summary>
	/// Compares only source 0's clip, so a stopped game track still counts.
	/// </summary>
	public bool isPlayingGameMusic {
		get {
            if (dynamicMusic != null) {
                return audioSources[0].clip == dynamicMusic.flightMusic;
            }
			return gameMusic.Contains(audioSources[0].clip);
		}
	}

	public bool IsPlayingMenuMusic {
		get {
			return audioSources[0].clip == menuMusic && audioSources[0].isPlaying;
		}
	}

	void Awake() {
		singleton = this;

		AwakeContinued();
	}

	public static Jukebox Instance {
		get {
			return singleton;
		}
	}

	private void AwakeContinued() {
		audioSources = GetComponents<AudioSource>();
	}

	void Start() {

		GameSettings.Instance.LoadVolumeOptions();

        if (Director.Instance != null) {
            Director.Instance.OnPlayerDeathEvent += OnPlayerDeath;
        }
	}

	/// <summary>
	/// Pauses every AudioSource in the scene, not only this object's, then drops the mixer's
	/// SfxVolume parameter to -80 dB.
	/// </summary>
	public void Pause() {
		var audioSources = FindObjectsOfType<AudioSource>();
		foreach (var source in audioSources) {
			source.Pause();
		}
		// do this last
		if (mixer != null) {
			mixer.SetFloat("SfxVolume", -80f);
		} else {
            Debug.LogError("Paused game with no mixer! There should really be a mixer assigned.");
        }
	}

	public void UnPause() {
		var audioSources = FindObjectsOfType<AudioSource>();
		foreach (var source in audioSources) {
			source.UnPause();
		}
		GameSettings.Instance.LoadVolumeOptions();
	}

	public void OnBeginMusic() {
        if (!GameSettings.options.IsMusicEnabled()) {
            return;
        }

        // Clearing fadeOut also ends a running OnFadeOutMusic loop and unblocks danger
        // transitions.
        currentGameMusicIndex = 0;
		fadeOut = false;

        if (dynamicMusic != null) {
            audioSources[0].clip = dynamicMusic.flightMusic;
            audioSources[1].clip = dynamicMusic.combatMusic;
            // Each group takes the first match by name; an empty match array throws, and mixer
            // must be assigned.
            flightGroup = mixer.FindMatchingGroups("Flight")[0];
            combatGroup = mixer.FindMatchingGroups("Combat")[0];
            transitionGroup = mixer.FindMatchingGroups("Transition")[0];

            // start playing our flight music
            audioSources[0].Stop();
            // Flight starts audible; on a cross-fade track combat plays silent beside it, so the
            // cross-fade only raises its volume. With transition clips combat stays stopped until a
            // transition schedules it.
            audioSources[0].volume = 1f;
            audioSources[0].Play();

            // stop and silence our combat music
            audioSources[1].Stop();
            audioSources[1].volume = 0f;
            if (!dynamicMusic.playTransitionClips) {
                audioSources[1].Play();
            }

            // stop our transition music
            audioSources[2].Stop();
        } else {
            // Without a dynamic track only the first gameMusic clip plays; an empty list leaves
            // source 0 untouched.
            if (gameMusic.Count > 0) {
                Debug.Log("MUSIC: " + gameMusic[0].name);
                var source = audioSources[0];
                source.Stop();
                source.clip = gameMusic[0];
                source.volume = 1f;
                source.Play();
            }
        }

		GameSettings.Instance.LoadVolumeOptions();
	}

    void OnPlayerDeath(DamageEvent damageEvent) {
        // Music stops only when no players remain; StopAllCoroutines also cancels a fade or
        // transition in progress.
        if (Director.Instance.PlayerCount <= 0) {
            audioSources[0].Stop();
            if (dynamicMusic != null) {
                audioSources[1].Stop();
                audioSources[2].Stop();
                StopAllCoroutines();
            }
        }
    }
		
	public void OnMenuMusic() {
        if (!GameSettings.options.IsMusicEnabled()) {
            return;
        }
		
        if (dynamicMusic != null) {
            audioSources[0].Stop();
            audioSources[1].Stop();
            audioSources[2].Stop();
            StopAllCoroutines();
        }

		var source = audioSources[0];
		// Menu music always loops and restarts from the beginning.
		source.loop = true;
		fadeOut = false;
		source.Stop();
		source.time = 0;
		source.clip = menuMusic;
		source.volume = 1f;
		source.Play();
	}

	public void FadeOutMusic(float delay = -1f) {
        if (audioSources[0].isPlaying) {
            StartCoroutine(OnFadeOutMusic(delay));
        }
	}

	IEnumerator OnFadeOutMusic(float delay = -1f) {
		if (!GameSettings.options.IsMusicEnabled()) {
			yield break;
        }

        fadeOut = true;

        // A negative delay falls back to fadeOutDelay. Each step lowers volume by deltaTime /
        // delay, so volume reaches zero once the steps' deltaTimes add up to delay: 150 steps of
        // 1/60 s for 2.5 s.
        if (delay < 0f) {
            delay = fadeOutDelay;
        }
		
        while (fadeOut && audioSources[0].volume > 0f) {
            audioSources[0].volume -= Time.deltaTime / delay;
            yield return new WaitForSeconds(Time.deltaTime);
        }
	}

	IEnumerator OnTransition(int fadeToTrack) {
        if (!GameSettings.options.IsMusicEnabled()) {
            yield break;
        }

        if (fadeOut) {
            Debug.LogError("Jukebox: beginning transition while one is already in progress!");
            yield break;
        }

        // Track 1 fades from 0 and track 0 fades from 1; any other index fades from 0.
        int fadeFromTrack = 0;
        if (fadeToTrack == 0) {
            fadeFromTrack = 1;
        }

        fadeOut = true;

        var fadeOutSource = audioSources[fadeFromTrack];
        var fadeInSource = audioSources[fadeToTrack];

        // The first flight-to-combat transition clip's length is passed as the minimum delay when
        // picking the transition point, whichever way the switch goes.
        float minDelay = dynamicMusic.flightToCombatTransitions[0].length;
        int transitionIndex = dynamicMusic.GetClosestTransitionIndex(fadeOutSource, minDelay);

        // transitionEndTime is where playback of the new track begins; transitionStartTime is used
        // as a delay from now until the switch.
        float transitionEndTime = dynamicMusic.transitionTimes[transitionIndex];
        float transitionStartTime = dynamicMusic.GetTransitionStartTime(transitionIndex, fadeOutSource);
        
        if (dynamicMusic.playTransitionClips) {
            // we're using transition clips
            var transitionSource = audioSources[2];
            var transitionClip = dynamicMusic.GetClipForTransition(fadeToTrack, transitionIndex);

            if (transitionClip == null) {
                Debug.LogError("Jukebox: couldn't find good transition clip!");
                fadeOut = false;
                yield break;
            }

            float duration = transitionClip.length;
            // The clip is scheduled to end exactly when the new track starts: with dspTime 100, a
            // start time of 6 and a 2 s clip, the clip plays at 104 and the new track at 106.
            double scheduledEndTime = AudioSettings.dspTime + transitionStartTime;
            double scheduledFadeTime = scheduledEndTime - duration;

            // start fading into our transition clip
            transitionSource.volume = 1f;
            transitionSource.clip = transitionClip;
            transitionSource.PlayScheduled(scheduledFadeTime);

            // start playing our new music at the designated transition time and play volume
            fadeInSource.Stop();
            fadeInSource.volume = 1f;
            fadeInSource.time = transitionEndTime;
            fadeInSource.PlayScheduled(scheduledEndTime);

            // silence the other track once the transition clip starts
            while (AudioSettings.dspTime < scheduledFadeTime) {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            fadeOutSource.volume = 0f;

            // wait until the fade is complete
            while (AudioSettings.dspTime < scheduledEndTime) {
                yield return new WaitForSeconds(Time.deltaTime);
            }         

            fadeOut = false;

        } else {
            // we're cross-fading the tracks
            float duration = dynamicMusic.crossFadeDuration;
            // Uses game time rather than the audio clock; the fade begins duration seconds before
            // the switch point so that it ends on it.
            float scheduledFadeTime = Time.time + transitionStartTime - duration;

            // wait till fade time
            while (Time.time < scheduledFadeTime) {
                yield return new WaitForSeconds(Time.deltaTime);
            }
            

            // cross-fade
            while (fadeOut && fadeInSource.volume < 1f && fadeOutSource.volume > 0f) {
                fadeOutSource.volume -= Time.deltaTime / duration;
                fadeInSource.volume += Time.deltaTime / duration;
                yield return new WaitForSeconds(Time.deltaTime);
            }
            

            fadeOut = false;
        }       

    }

    public void OnDangerBegin() {
        // Ignored while music is off, danger is already active, a fade is running or menu music is
        // playing.
        if (!GameSettings.options.IsMusicEnabled() || inDanger || fadeOut || IsPlayingMenuMusic) {
            return;
        }

        inDanger = true;

        if (dynamicMusic != null) {
            StartCoroutine(OnTransition(1));
        }
    }

    public void OnDangerEnd() {
        if (!GameSettings.options.IsMusicEnabled() || !inDanger || fadeOut) {
            return;
        }

        inDanger = false;

        if (dynamicMusic != null) {
            StartCoroutine(OnTransition(0));
        }
    }

	/// <summary>
	/// Gets the time of the current clip
	/// </summary>
	/// <returns></returns>
	public float GetTime() {
        if (audioSources[1].volume > 0f) {
            return audioSources[1].time;
        }
		return audioSources[0].time;
	}

	/// <summary>
	/// Gets the total duration of the music
	/// </summary>
	/// <returns></returns>
	public float GetCurrentMusicClipLength() {
        if (audioSources[1].volume > 0f) {
            return audioSources[1].clip.length;
        }
        return audioSources[0].clip.length;
	}

	/// <summary>
	/// Seeks to a specific time
	/// </summary>
	/// <param name="time"></param>
	public void Seek(float time) {
		audioSources[0].time = time;
        audioSources[1].time = time;
	}
}
