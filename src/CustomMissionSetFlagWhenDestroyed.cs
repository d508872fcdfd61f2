using UnityEngine;

/// <summary>
/// Names the custom-mission flag set when its object is killed (the Destroyable's OnKill
/// broadcast) or when a WingmanSpawner's whole squadron is down. Nothing keeps or reads mission
/// flags yet, so the flag is only logged.
/// </summary>
public class CustomMissionSetFlagWhenDestroyed : MonoBehaviour
{
    public string flag;

    public void OnKill()
    {
        Debug.Log("Custom mission flag set: " + flag);
    }
}
