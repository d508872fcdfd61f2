/*
 * Stores an area-effect radius, default 10, and a time, default 0.5.
 */
using UnityEngine;

public class CustomBulletAOE : MonoBehaviour
{
    public float radius = 10;
    public float time = 0.5f;
}
