/*
 * Builds an aircraft's weapons from per-group prefabs. Consolidate first merges groups that share
 * a prefab into one with a scaled clip. SpawnWeapons then empties each mount under a group's root
 * and places a fresh instance there, applying saved upgrades for the player, charge particles, and
 * removal of the weapon's graphics child. After that, AeroMods scale flight and hit points, the
 * skin is applied and OnWeaponsSpawned is broadcast. Load(Loadout) rewrites groups, skin and mods
 * from a slot list, so it has to run before SpawnWeapons for its prefabs to spawn.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WeaponGroupData
{
	public Transform root;
	public GameObject weaponPrefab;
	public float maxClipSizeMultiplier = 1.0f;
}

public class WeaponSpawner : MonoBehaviour
{
	public bool spawnOnAwake;

	public AeroMod[] mods;

	public WeaponGroupData[] weaponGroups;

	public Material skin;
	public Material decal;
	public ParticleSystem[] chargeParticles;

	/// <summary>
	/// Slot order shared with the loadout's slotPrefabs: index 0 primary, 1 to 3 secondary, 4
	/// special, 5 skin, 6 AeroMod.
	/// </summary>
	public readonly AircraftSlot[] staticSlotTypes = new AircraftSlot[] { AircraftSlot.PrimaryWeapon, AircraftSlot.SecondaryWeapon, AircraftSlot.SecondaryWeapon,
																		  AircraftSlot.SecondaryWeapon, AircraftSlot.Special, AircraftSlot.Skin, AircraftSlot.AeroMod };

	/// <summary>
	/// Fills slotPrefabs by index in weaponGroups order, matching how Load(Loadout) reads slots 0
	/// to 4 back.
	/// </summary>
	public Loadout GetCurrentLoadout()
	{
		var result = new Loadout();

		int i = 0;
		foreach(var wg in weaponGroups)
		{
			result.slotPrefabs[i] = wg.weaponPrefab;
			++i;
		}

		return result;
	}

	void Awake()
	{
		if (spawnOnAwake)
		{
			SpawnWeapons();
		}
	}

	public void SpawnWeapons()
	{
		Consolidate();

		foreach (WeaponGroupData data in weaponGroups)
		{
			if (data.root == null)
			{
				Debug.LogError("Missing weapongroup root: " + data.weaponPrefab.name);
				continue;
			}
			// Every child of root is a mount, and it is emptied first so that respawning replaces
			// weapons rather than stacking them.
			foreach (Transform child in data.root)
			{
				foreach (Transform child2 in child)
				{
					GameObject.DestroyImmediate(child2.gameObject);
				}

				if (data.weaponPrefab == null)
				{
					continue;
				}

				GameObject weaponGO = GameObject.Instantiate(data.weaponPrefab, child.position, child.rotation);
				weaponGO.name = weaponGO.name.Replace("(Clone)", string.Empty);
				
				weaponGO.transform.parent = child;
				weaponGO.gameObject.SetActive(true);
				weaponGO.SendMessage("AttachTo", transform);

				Weapon weapon = weaponGO.GetComponent<Weapon>();
				
				if(weapon != null)
				{
					if(Director.Instance != null && Director.Instance.IsPlayer(gameObject))
					{
						WeaponUpgrader upgrader = weaponGO.GetComponent<WeaponUpgrader>();
						
						if (upgrader != null)
						{
							// Looks up the saved level by this instance's name, which has had
							// "(Clone)" stripped so it matches the prefab name; level 1 needs no
							// upgrade.
							int level = Upgrader.GetUpgradeLevel(weapon.gameObject.name);
							if (level > 1)
							{
								upgrader.UpgradeToLevel(level);
							}
						}
					}
					
					// The multiplier comes from Consolidate: three groups sharing a prefab with
					// clip 4 leave one group spawning with clip 12.
					if(data.maxClipSizeMultiplier > 0.0f)
					{
						weapon.maxClipSize = Mathf.RoundToInt((float)weapon.maxClipSize * data.maxClipSizeMultiplier);
					}
				}

				ChargeUpWeapon charger = weaponGO.GetComponent<ChargeUpWeapon>();

				if(charger != null)
				{
					charger.particles = chargeParticles;
				}

				Transform graphics = weaponGO.transform.Find("graphics");
				if (graphics != null)
				{
					Destroy(graphics.gameObject);
				}
			}
		}

		foreach (var mod in mods)
		{
			if (mod != null)
			{
				Load(mod);
			}
		}

		Load(skin, decal);

		BroadcastMessage("OnWeaponsSpawned", SendMessageOptions.DontRequireReceiver);
	}


	public void Load(Loadout loadout)
	{
    // The transform named "gun" is the placement for gun weapons in later slots, while
    // "primary_gun" takes over as the primary group's root.
    Transform primaryGun = transform.Find("gun");
    Transform gun = transform.Find("primary_gun");

    // aircrafts have 7 slots, cosmetics, lasers, special
    for (int i = 0; i < loadout.slotPrefabs.Count; i++)
    {
      var wep = loadout.slotPrefabs[i];
      if (i == 0 && wep != null && gun != null)
      {
        Transform graphicsGun = transform.Find("graphics/primary_gun");
        Weapon m = wep.GetComponent<Weapon>();
        // A gun in slot 0 swaps the primary root to primary_gun and hides the old root; any other
        // weapon keeps the gun model hidden.
        if (m.isGun)
		    {
		      gun.gameObject.SetActive(true);
		      gun.gameObject.name = "primary";
		      graphicsGun.gameObject.SetActive(true);
		      weaponGroups[i].root.name = "old_primary";
		      weaponGroups[i].root.gameObject.SetActive(false);
		      weaponGroups[i].root = gun;
		    }
		    else
		    {
		      gun.gameObject.SetActive(false);
		      graphicsGun.gameObject.SetActive(false);
		    }
		  }

      // Slots 0 to 4 each set a group's prefab, or clear it when the slot is empty, so
      // weaponGroups needs at least five entries.
      if (i <= 4)
      {
        if (wep != null)
        {
          weaponGroups[i].weaponPrefab = wep;
          var maybeGun = wep.GetComponent<Weapon>();
          //1-4 are weapons
          if (i > 0 && maybeGun != null && maybeGun.isGun && primaryGun != null)
          {
            weaponGroups[i].root.position = primaryGun.position;
            weaponGroups[i].root.rotation = primaryGun.rotation;
          }
        }
        else
        {
          weaponGroups[i].weaponPrefab = null;
        }
      }
      else if (i == 5 && wep != null)
      {
        //5 == skin
        skin = PrefabUtils.GetSkinMaterial(wep);
        decal = PrefabUtils.GetDecalMaterial(wep);
      }
      else if (i == 6 && wep != null)
      {
        //6 == mod
        //can only use 1
        mods = new[] { wep.GetComponent<AeroMod>() };
      }
    }
  }

  /// <summary>
  /// Multiplies the current values, so each further call stacks on top; a hitpoints factor of 1.5
  /// on 101 points gives floor(151.5) = 151.
  /// </summary>
  public void Load(AeroMod mod)
	{
		var airfoil = GetComponent<Airfoil>();
		var destroyable = GetComponent<Destroyable>();

		airfoil.maxThrust *= mod.thrust;
		airfoil.maxSpeed *= mod.thrust;
		airfoil.yprSpeed *= mod.maneuver;
		destroyable.hitPoints = Mathf.FloorToInt(destroyable.hitPoints * mod.hitpoints);
	}

	public void Load(Material skin, Material decal)
	{
		if (skin != null)
		{
			TeamSettings.Instance.SetSkin(gameObject, skin, decal);
		}
	}

	/// <summary>
	/// The first group holding a prefab name gets maxClipSizeMultiplier equal to how many groups
	/// hold that name, and later ones get a null prefab. One spawned weapon then stands in for all
	/// of them: counts {A:2, B:1} leave the first A with multiplier 2, the second A empty and B
	/// untouched. It rewrites weaponGroups in place.
	/// </summary>
	public void Consolidate()
	{
		Dictionary<string, int> weaponCounts = new Dictionary<string, int>();

		// Don't need to consolidate single-weapon aircraft.
		if(weaponGroups.Length < 2)
		{
			return;
		}

		foreach (var weapon in weaponGroups)
		{
			if (weapon.weaponPrefab != null)
			{
				if (!weaponCounts.ContainsKey(weapon.weaponPrefab.name))
				{
					weaponCounts[weapon.weaponPrefab.name] = 0;
				}
				++weaponCounts[weapon.weaponPrefab.name];
			}
		}

		foreach (var key in weaponCounts)
		{
			bool updated = false;
			if (key.Value > 1)
			{
				foreach (var data in weaponGroups)
				{
					if (data.weaponPrefab != null)
					{
						if (data.weaponPrefab.name == key.Key)
						{
							if (!updated)
							{
								data.maxClipSizeMultiplier = key.Value;
								updated = true;
							}
							else
							{
								data.weaponPrefab = null;
							}
						}
					}
				}
			}
		}
	}
}
