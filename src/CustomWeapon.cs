using UnityEngine;

/// <summary>
/// A data-only component for mod weapons, and for mod bullets that fire sub-munitions: the mod
/// loader turns it into a Weapon by copying the fields of the same name. New ones start with
/// Weapon's defaults (clip 5, unlimited ammo).
/// </summary>
public class CustomWeapon : MonoBehaviour
{
    public GameObject bulletPrefab;
    public float accuracy;
    public bool fullClipReload;
    public Texture2D targetConeTexture;
    public Texture2D outerTargetConeTexture;
    public GameObject targetConePrefab;
    public GameObject outerTargetConePrefab;
    public GameObject fireEffectPrefab;
    public int maxClipSize = 5;
    public int maxAmmo = -1;
    public float rate = 1f;
    public float reloadRate = 0.5f;
    public bool replaceMaterial = true;
    public Vector3 addedRotation = Vector3.zero;
    public bool isGun;
}
