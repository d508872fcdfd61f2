using UnityEngine;

/// <summary>
/// Names the custom-mission flag set when its object is killed (the Destroyable's OnKill
/// broadcast) or when a WingmanSpawner's whole squadron is down. The island's SiteRenderer keeps
/// the flag and spawns what waits on it.
/// </summary>
public class CustomMissionSetFlagWhenDestroyed : MonoBehaviour
{
    public string flag;

    public void OnKill()
    {
        Debug.Log("Custom mission flag set: " + flag);
        FindObjectOfType<SiteRenderer>().SetFlag(flag);
    }
}
