/*
 * Fighter settings: death-effect prefabs with extra counts, grouped in a serializable class, plus
 * damage shake and radar range.
 */
using System;
using UnityEngine;

public class CustomFighter : MonoBehaviour
{
    public DeathFXSettings deathFX;

    public float damageShake = 0.5f;
    public float radarRange = 2000;
}

[Serializable]
public class DeathFXSettings
{
    public GameObject boomPrefab;
    public int extraBooms;
    public GameObject trailPrefab;
    public int extraTrails;
}
