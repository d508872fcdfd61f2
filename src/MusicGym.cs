/*
 * A test screen for the jukebox's dynamic music. It shows the current track, the combat or flight
 * mode and the play time. Buttons switch the mode, pick a listed track, or seek shortly before one
 * of the track's transition times and then switch the mode.
 */
using UnityEngine;

#pragma warning disable
public class MusicGym : MonoBehaviour {

    public Jukebox jukebox;

    public DynamicMusicTrack[] dynamicMusics;

    void Start() {
        jukebox.OnBeginMusic();
    }

    void OnGUI() {
        int width = 800;
        int height = 800;
        GUI.Box(new Rect(20, 20, width, height), "Music Gym!");
        GUILayout.BeginArea(new Rect(20, 20, 200, height));

        // The track is read once per GUI pass, so after a track button is pressed the key-time
        // buttons still show the old track until the next pass.
        DynamicMusicTrack track = jukebox.dynamicMusic;
        float[] keyTimes = track.transitionTimes;

        GUILayout.Label(track.name);

        if (jukebox.inDanger) {
            GUILayout.Label("Current mode: Combat");
        } else {
            GUILayout.Label("Current mode: Flight");
        }

        GUILayout.Label("Current time:   " + jukebox.GetTime().ToString());

        if (GUILayout.Button("Transition NOW")) {
            if (!jukebox.inDanger) {
                jukebox.OnDangerBegin();
            } else {
                jukebox.OnDangerEnd();
            }
        }

        GUILayout.Label("Choose track:");

        for(int i = 0; i < dynamicMusics.Length; ++i) {
            DynamicMusicTrack musicTrack = dynamicMusics[i];

            if (GUILayout.Button(musicTrack.name)) {
                jukebox.dynamicMusic = musicTrack;
                jukebox.OnBeginMusic();
            }
        }

        GUILayout.EndArea();

        GUILayout.BeginArea(new Rect(250, 40, 300, height));

        for(int i = 0; i < keyTimes.Length; ++i) {
            if (GUILayout.Button(keyTimes[i].ToString())) {
                float crossfadeDuration = track.crossFadeDuration;

                // When transition clips play, the clip's length replaces the crossfade time; the
                // first argument is 1 while in flight mode and 0 in combat.
                if (track.playTransitionClips) {
                    int transitionTo = 1;
                    if (jukebox.inDanger) {
                        transitionTo = 0;
                    }
                    var clip = track.GetClipForTransition(transitionTo, i);
                    crossfadeDuration = clip.length;
                }


                float timeBuffer = 1f;
                // Seeks back by the transition span plus 1 second: key time 30 with a 4 second
                // crossfade seeks to 25.
                float seekTime = keyTimes[i] - crossfadeDuration - timeBuffer;
                // A negative seek wraps from the end of the current mode's clip: key 2 with
                // crossfade 4 gives -3, so a 60 second flight clip seeks to 57.
                if (seekTime < 0) {
                    if (jukebox.inDanger) {
                        seekTime = track.combatMusic.length + seekTime;
                    } else {
                        seekTime = track.flightMusic.length + seekTime;
                    }
                }
                jukebox.Seek(seekTime);

                if (!jukebox.inDanger) {
                    jukebox.OnDangerBegin();
                } else {
                    jukebox.OnDangerEnd();
                }
            }
        }

        GUILayout.EndArea();
    }
}
