using UnityEngine;

/// <summary>
/// Hex-cell terrain. While its object is active the overworld uses it instead of
/// OverworldRenderer; EnvironmentSetup hands it the ground material.
/// </summary>
public class HexGrid : MonoBehaviour
{
    public Material terrainMaterial;
}
