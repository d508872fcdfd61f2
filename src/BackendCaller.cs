/*
 * Queues actions per BackendService and runs at most one per service each frame, oldest first. An
 * action runs only when more than the platform's call rate in seconds of unscaled time has passed
 * since that service's last call. Call creates the host GameObject on first use and keeps it
 * across scene loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BackendCaller : MonoBehaviour
{
    private static BackendCaller Instance;

    Dictionary<BackendService, List<Action>> calls = new Dictionary<BackendService, List<Action>>();
    Dictionary<BackendService, float> lastCallTimes = new Dictionary<BackendService, float>();
    public static void Init()
    {
        GameObject go = new GameObject();
        Instance = go.AddComponent<BackendCaller>();
        GameObject.DontDestroyOnLoad(go);
    }

    private void Update()
    {
        float callRate = GameSettings.Platform.GetBackendCallRate();
        //process calls
        foreach(var call_list in calls)
        {
            // Unscaled time keeps pausing or time scaling from holding back the queue.
            if (call_list.Value.Count > 0 && Time.unscaledTime - lastCallTimes[call_list.Key] > callRate)
            {
                var call = call_list.Value[0];
                call();
                lastCallTimes[call_list.Key] = Time.unscaledTime;
                call_list.Value.RemoveAt(0);
            }
        }
        
    }

    void DoCall(BackendService service, System.Action call)
    {
        if (!calls.ContainsKey(service))
        {
            calls[service] = new List<Action>();
            // A start time of 0 lets a new service's first call run once unscaled time passes
            // callRate.
            lastCallTimes[service] = 0f;
        }
        calls[service].Add(call);
    }

    public static void Call(BackendService service, System.Action call)
    {
        if (Instance == null)
        {
            Init();
        }
        Instance.DoCall(service, call);
    }
}
