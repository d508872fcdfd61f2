/*
 * Static shortcuts that hand each path to GameSettings.Instance.resourceBundle, so that bundle
 * must exist before any call; the LoadAll variants copy its results into arrays.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class GameResources {
    public static Object Load(string path, string extension = ".prefab") {
        return GameSettings.Instance.resourceBundle.Load(path);
    }

    public static T Load<T>(string path, string extension = ".prefab") where T : Object {
        return GameSettings.Instance.resourceBundle.Load<T>(path);
    }

    public static Object[] LoadAll(string path) {
        return GameSettings.Instance.resourceBundle.LoadAll(path).ToArray();
    }

    public static T[] LoadAll<T>(string path) where T : Object {
        return GameSettings.Instance.resourceBundle.LoadAll<T>(path).ToArray();
    }
}
