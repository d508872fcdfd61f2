// Stand-in for the iTween plugin (not available here): moves, rotations and colour fades run over
// the frames of the engine loop in scaled time; Stop ends a GameObject's tweens where they are.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween
{
    public enum EaseType { linear, easeOutCubic }

    readonly GameObject target;
    readonly Action<float> apply;
    readonly float time;
    readonly EaseType ease;
    float elapsed;
    bool stopped;
    static readonly List<iTween> live = new List<iTween>();

    iTween(GameObject target, float time, EaseType ease, Action<float> apply)
    {
        this.target = target;
        this.time = time;
        this.ease = ease;
        this.apply = apply;
        live.Add(this);
        Tweens.running.Add(Step);
    }

    bool Step()
    {
        if (stopped || !target)
        {
            live.Remove(this);
            return false;
        }
        elapsed += Time.deltaTime;
        float t = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
        apply(ease == EaseType.easeOutCubic ? 1f - Mathf.Pow(1f - t, 3f) : t);
        if (t >= 1f)
            live.Remove(this);
        return t < 1f;
    }

    static void Move(GameObject target, Vector3 from, Vector3 to, float time)
    {
        var t = target.transform;
        // Moves and rotations here are always linear, unlike iTween, whose plain overloads ease
        // with its default easeOutExpo.
        new iTween(target, time, EaseType.linear, k => t.position = Vector3.Lerp(from, to, k));
    }

    public static void Stop(GameObject target)
    {
        foreach (var t in live.ToArray())
            if (t.target == target)
                t.stopped = true;
    }

    public static void MoveTo(GameObject target, Vector3 position, float time) { Move(target, target.transform.position, position, time); }

    public static void MoveFrom(GameObject target, Vector3 position, float time)
    {
        Vector3 end = target.transform.position;
        target.transform.position = position;
        Move(target, position, end, time);
    }

    public static void RotateTo(GameObject target, Vector3 rotation, float time)
    {
        var t = target.transform;
        Quaternion from = t.rotation, to = Quaternion.Euler(rotation);
        new iTween(target, time, EaseType.linear, k => t.rotation = Quaternion.Slerp(from, to, k));
    }

    // Hashtable keys: "amount" (Vector3 of degrees), "time", "easetype".
    public static void RotateAdd(GameObject target, Hashtable args)
    {
        var t = target.transform;
        Vector3 amount = (Vector3)args["amount"];
        float time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
        // Only an EaseType value is read here, and only linear and easeOutCubic exist; iTween also
        // accepts the ease's name as a string.
        EaseType ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
        Vector3 from = t.localEulerAngles;
        new iTween(target, time, ease, k => t.localEulerAngles = from + amount * k);
    }

    static IEnumerable<Material> Materials(GameObject target)
    {
        foreach (var r in target.GetComponentsInChildren<Renderer>())
            if (r.sharedMaterial != null)
                yield return r.material;
    }

    public static void ColorTo(GameObject target, Color color, float time)
    {
        foreach (var m in Materials(target))
        {
            Color from = m.color;
            new iTween(target, time, EaseType.linear, k => m.color = Color.Lerp(from, color, k));
        }
    }

    public static void FadeTo(GameObject target, float alpha, float time)
    {
        foreach (var m in Materials(target))
        {
            Color from = m.color;
            new iTween(target, time, EaseType.linear, k => m.color = new Color(from.r, from.g, from.b, Mathf.Lerp(from.a, alpha, k)));
        }
    }
}
