using System.Linq;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MusicTests
{
    static AudioClip Clip(string name, float length) { return new AudioClip { name = name, length = length }; }

    static DynamicMusicTrack Track(string name)
    {
        var track = ScriptableObject.CreateInstance<DynamicMusicTrack>();
        track.name = name;
        track.flightMusic = Clip(name + "_flight", 32f);
        track.combatMusic = Clip(name + "_combat", 32f);
        track.transitionTimes = new[] { 0f, 8f, 16f, 24f };
        track.playTransitionClips = true;
        track.flightToCombatTransitions = track.transitionTimes.Select(t => Clip("fc" + t, 2f)).ToArray();
        track.combatToFlightTransitions = track.transitionTimes.Select(t => Clip("cf" + t, 2f)).ToArray();
        return track;
    }

    // The music gym scene: the jukebox with its flight, combat and transition sources, the gym's
    // debug screen, and an options menu whose music slider calls OnSetMusicVolume.
    static void GymMusicScene(GameSettings settings)
    {
        var track = Track("track_a");
        var jukebox = Play.Object("Jukebox", go =>
        {
            for (int i = 0; i < 3; i++)
                go.AddComponent<AudioSource>();
            var j = go.AddComponent<Jukebox>();
            j.mixer = settings.mixer;
            j.dynamicMusic = track;
            j.menuMusic = Clip("menu", 20f);
            j.gameMusic = new System.Collections.Generic.List<AudioClip>();
        }).GetComponent<Jukebox>();
        Play.Object("MusicGym", go =>
        {
            var gym = go.AddComponent<MusicGym>();
            gym.jukebox = jukebox;
            gym.dynamicMusics = new[] { track, Track("track_b") };
        });
        Play.Object("OptionsMenu", go =>
        {
            var menu = go.AddComponent<OptionsMenu>();
            foreach (var field in typeof(OptionsMenu).GetFields())
                if (typeof(Selectable).IsAssignableFrom(field.FieldType) && field.FieldType != typeof(Selector))
                    field.SetValue(menu, Host.Child(go, field.Name).AddComponent(field.FieldType));
            menu.musicVolumeSlider.onValueChanged.AddListener(menu.OnSetMusicVolume);
        });
    }

    static float MusicDb(GameSettings settings)
    {
        settings.mixer.GetFloat("MusicVolume", out float db);
        return db;
    }

    // The gym starts the flight music, its buttons move to the combat music at the track's next
    // transition point and back, the fade takes the volume down, the menu music ignores danger,
    // and the options' music volume stops and restarts the jukebox and sets the mixer.
    [Fact]
    public void JukeboxFollowsDangerFadesAndVolume() { Isolated.Run(Gym, Isolated.NewFolder()); }

    static void Gym(string folder)
    {
        var settings = Play.Booted(folder);
        Host.SceneLoaded += (scene, mode) => { if (scene == "gym_music") GymMusicScene(settings); };
        GameLevel.LoadLevel("gym_music");
        Assert.True(Play.Until(() => Jukebox.Instance != null && Jukebox.Instance.isPlayingGameMusic));
        var jukebox = Jukebox.Instance;
        var sources = jukebox.GetComponents<AudioSource>();
        var track = jukebox.dynamicMusic;
        Assert.True(sources[0].isPlaying);
        Assert.False(sources[1].isPlaying);
        Assert.Equal(Mathf.Lerp(-20f, 0f, 0.8f), MusicDb(settings), 3);

        // Danger: the flight track plays on to its next transition point past the clip's lead.
        Host.ClickGUI("Transition NOW");
        float point = Time.unscaledTime + 8f - sources[0].time;
        Assert.True(Play.Until(() => sources[0].volume == 0f, 900));
        Assert.True(jukebox.inDanger);
        Assert.Same(track.flightToCombatTransitions[1], sources[2].clip);
        Assert.True(sources[2].isPlaying);
        Assert.InRange(point - Time.unscaledTime, 1.9f, 2.1f);
        Assert.True(Play.Until(() => Time.unscaledTime > point, 300));
        Assert.True(sources[1].isPlaying);
        Assert.Equal(1f, sources[1].volume);
        Assert.Equal(track.combatMusic, sources[1].clip);

        // The gym's key-time button seeks before the 16 s point and goes back to flight there.
        Host.Frames(10);
        Host.ClickGUI("16");
        Assert.True(Play.Until(() => sources[1].volume == 0f, 300));
        Assert.False(jukebox.inDanger);
        Assert.Same(track.combatToFlightTransitions[2], sources[2].clip);
        Host.Seconds(2.5f);
        Assert.Equal(1f, sources[0].volume);
        Assert.True(sources[0].isPlaying);

        // Fading out takes the playing track to silence over the given time.
        jukebox.FadeOutMusic(1f);
        Host.Seconds(0.5f);
        Assert.InRange(sources[0].volume, 0.3f, 0.7f);
        Assert.True(Play.Until(() => sources[0].volume <= 0f, 60));

        // The menu music plays from the start and danger leaves it alone.
        jukebox.OnMenuMusic();
        Assert.True(jukebox.IsPlayingMenuMusic);
        Host.ClickGUI("Transition NOW");
        Host.Frames(30);
        Assert.False(jukebox.inDanger);
        Assert.True(jukebox.IsPlayingMenuMusic);

        // Music volume 0 in the options stops the jukebox and mutes the mixer, and the gym starts
        // no track; a volume above 0 plays again.
        var menu = Object.FindObjectOfType<OptionsMenu>();
        menu.musicVolumeSlider.value = 0f;
        Assert.False(sources[0].isPlaying);
        Assert.Equal(-80f, MusicDb(settings));
        Host.ClickGUI("track_b");
        Host.Frame();
        Assert.Equal("track_b", jukebox.dynamicMusic.name);
        Assert.False(sources[0].isPlaying);
        menu.musicVolumeSlider.value = 0.5f;
        Assert.True(sources[0].isPlaying);
        Assert.Equal(-10f, MusicDb(settings), 3);
        Play.NoExceptions();
    }

    // A cross-fade track (no transition clips): when danger begins the combat track is heard
    // rising while the flight track fades out.
    [Fact]
    public void CrossFadeTrackPlaysCombatOnDanger() { Isolated.Run(CrossFade, Isolated.NewFolder()); }

    static void CrossFade(string folder)
    {
        var settings = Play.Booted(folder);
        Host.SceneLoaded += (scene, mode) => { if (scene == "gym_music") GymMusicScene(settings); };
        GameLevel.LoadLevel("gym_music");
        Assert.True(Play.Until(() => Jukebox.Instance != null && Jukebox.Instance.isPlayingGameMusic));
        var sources = Jukebox.Instance.GetComponents<AudioSource>();
        Object.FindObjectOfType<MusicGym>().dynamicMusics[1].playTransitionClips = false;
        Host.ClickGUI("track_b");
        Host.Frame();
        Host.ClickGUI("Transition NOW");
        Assert.True(Play.Until(() => sources[0].volume < 0.9f, 900));
        float combat = sources[1].volume, flight = sources[0].volume;
        Host.Seconds(0.5f);
        Assert.True(sources[1].isPlaying);
        Assert.True(sources[1].volume > combat && sources[0].volume < flight);
        Assert.True(Play.Until(() => sources[0].volume <= 0f, 300));
        Assert.True(sources[1].isPlaying);
        Play.NoExceptions();
    }
}
