/*
 * Destroyable settings: hit points (default 100), a boom prefab, and flags for kill, shatter,
 * material and visibility behavior.
 */
using UnityEngine;

public class CustomDestroyable : MonoBehaviour
{
    public int hitPoints = 100;
    public bool destroyOnKill = true;
    public GameObject boom;
    public bool shatterOnKill;
    public bool extraBooms;
    public bool dontUseTeamMaterial;
    public bool dontHurtCollidingVehicles;
    public bool hidden;
}
