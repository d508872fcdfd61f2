using System;
using System.IO;
using StandIn;

/// <summary>
/// Starts the game as the engine would: loads scene 0 and runs frames until the game is
/// initialized and has asked for its first menu scene. Arguments: [dataPath] [persistentDataPath].
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string cwd = Directory.GetCurrentDirectory();
        string dataPath = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(cwd, "Data"));
        string persistentPath = Path.GetFullPath(args.Length > 1 ? args[1] : Path.Combine(cwd, "Persistent"));
        Host.Echo = true;
        Console.WriteLine("data: " + dataPath + "\npersistent data: " + persistentPath);
        Boot.Launch(dataPath, persistentPath, Boot.CreateSettings());
        bool arrived = Host.RunUntil(() => GameSettings.isInitialized && Host.ActiveScene != Boot.Scenes[0], 3600);
        Console.WriteLine(arrived ? "arrived at scene: " + Host.ActiveScene : "the game did not reach its first menu scene");
        return arrived ? 0 : 1;
    }
}
