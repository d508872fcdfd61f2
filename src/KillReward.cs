/*
 * Per-kill reward values: cash, tech points, threat, casualties and war score.
 */
using UnityEngine;

public class KillReward : MonoBehaviour
{
    public int cash;
    public int techPoints;
    public int threat;
    public int casualties;
    public int warScore;
}
