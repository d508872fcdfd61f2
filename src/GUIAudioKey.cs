// Each value is an index into GUIAudio.sounds, so the sound list must follow this order.
public enum GUIAudioKey
{
    Back,
    Error,
    LevelUp,
    Move,
    Open,
    StartGame,
    TickUp,
    Unlock
}
