/*
 * Player-side input and HUD glue for the player's aircraft. Start hides the pause screen, caches
 * the flight controller, registers the carrier as a base and schedules a refresh of mission
 * targets. Update turns F5 and F6 into follow or attack orders for every assigned wingman, then
 * prunes the target blips each frame. OnPauseGame freezes or resumes time, and OnEnableMap shows
 * or hides the minimap.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlayerControls : MonoBehaviour 
{
    public Transform pausedScreen;
    public Transform minimapRoot;
    public Fighter[] wingmen;
    FlightController controls;
    public int playerNumber = 1;

    public List<GameObject> baseObjects = new List<GameObject>();
    /// <summary>
    /// Holds the GameObject of each CommandCenter found by the last scan; other code can read it as
    /// a public list.
    /// </summary>
    public List<GameObject> blipObjects = new List<GameObject>();
    
    void Start()
    {
        pausedScreen.gameObject.SetActive(false);
        controls = GetComponent<FlightController>();

        if (Director.Instance.Carrier != null)
        {
            baseObjects.Add(Director.Instance.Carrier.gameObject);
        }
        UpdateMissionTargets();
    }

    public void UpdateMissionTargets()
    {
        // Invoke finds the method by its name string and counts scaled time, so the scan never
        // fires while Time.timeScale is 0. Several calls within 0.1 seconds queue several scans.
        Invoke("DoUpdateMissionTargets", 0.1f);
    }

    void DoUpdateMissionTargets()
    {
        // The list is rebuilt from scratch each time, so repeated scans never duplicate entries.
        blipObjects.Clear();

        CommandCenter[] cs = FindObjectsOfType<CommandCenter>();
        for (int i = 0; i < cs.Length; i++)
        {
            blipObjects.Add(cs[i].gameObject);
        }
    }
	
	// Update is called once per frame
	void Update () 
    {
        if (Input.GetKeyDown(KeyCode.F5))
        {
            foreach (Fighter w in wingmen)
            {
                if (w != null)
                {
                    Debug.Log("Command: Follow");
                    // BroadcastMessage reaches each component on the wingman and its children that
                    // has this method, and passes the player's root transform as the one to
                    // follow.
                    w.gameObject.BroadcastMessage("OnAICommandFollow", this.transform.root);
                }
            }
            Director.Instance.transform.Find("DialogBox").GetComponent<TweenText>().PrintDialog("PORKINS: I got yer wing, boss.", 2f);

        }
        else if (Input.GetKeyDown(KeyCode.F6))
        {
            foreach (Fighter w in wingmen)
            {
                if (w != null)
                {
                    Debug.Log("Command: Attack");
                    w.gameObject.BroadcastMessage("OnAICommandAttack");
                }
            }
            Director.Instance.transform.Find("DialogBox").GetComponent<TweenText>().PrintDialog("PORKINS: Let's vape em!", 2f);
        }

        for (int i = 0; i < blipObjects.Count; i++)
        {
            // Unity's overloaded == treats destroyed objects as null. Stepping i back after
            // RemoveAt keeps the element that shifted into slot i from being skipped.
            if (blipObjects[i] == null || blipObjects[i].GetComponent<CommandCenter>() == null)
            {
                blipObjects.RemoveAt(i);
                i--;
            }
        }
	}

    void OnPauseGame(bool paused)
    {
        if (paused)
        {
            pausedScreen.gameObject.SetActive(true);
            // A timeScale of 0 halts physics and scaled timers. GameTime.isPaused is set alongside
            // it for code that reads that flag.
            Time.timeScale = 0;
            GameTime.isPaused = true;
        }
        else
        {
            pausedScreen.gameObject.SetActive(false);
            Time.timeScale = 1;
            GameTime.isPaused = false;
        }
    }

    void OnEnableMap(bool show)
    {
        minimapRoot.gameObject.SetActive(show);
    }
}
