/*
 * Workshop menu chooser whose choices are starting weapons, unlocked items and available aircraft.
 * Gaining focus rebuilds that list, refreshes the cash label and marks items already in the
 * player's loadout with overlays. Submit and AltAction both try to buy the next upgrade level for
 * the selected item from player 1's progress, then refresh visuals and play a success or error
 * effect. SelectChoice fills the stats, upgrade preview and cost labels, and Cancel tells the
 * parent menu to end the workshop.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;
using Rewired;
using System;
using SkyRogueModTool;

public class WorkshopChooser : Chooser
{
	public Transform parentMenu;

	// Use new set of choosers
	public Chooser primaryWeaponChooser;
	public Chooser[] secondaryWeaponChoosers;
	public Chooser aeromodChooser;

	public TextMesh label_stats;
	public TextMesh label_upgradeStats;
	public TextMesh label_cost;
	public TextMesh label_player_scrap;
	public GameObject boughtOverlayPrefab;
	public GameObject inLoadoutOverlayPrefab;
	public GameObject upgradeEffect;

	List<Transform> spawnedOverlays = new List<Transform>();

	/// <summary>
	/// The choice list is rebuilt before the overlays, since overlays look up choicePrefabs by
	/// index.
	/// </summary>
	public void OnGUIFocus()
	{
		UpdateChoicePrefabs();
		UpdateUnlockVisuals();
		UpdateCashDisplay();
		UpdateChooserOverlays();
		base.OnGUIFocus();
	}

	public void OnGUILoseFocus()
	{
		base.OnGUILoseFocus();
	}

	public override void Submit()
	{
		// Submit upgrades the item rather than equipping it.
		AltAction();
	}
	public override void Cancel()
	{
		if ( parentMenu != null )
		{
			// SendMessage reaches OnAerolabEnd only on components of the parent menu's own
			// GameObject.
			parentMenu.gameObject.SendMessage( "OnAerolabEnd" );
		}
	}

	public static bool UpgradeItem( GameObject prefab )
	{
		PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
		PlayerProgress globalProgress = GameSettings.GetProgress( 1 );
		if ( globalProgress.upgrades == null )
		{
			globalProgress.upgrades = new Dictionary<string, int>();
		}

		Upgrader upgrader = prefab.GetComponent<Upgrader>();
		// The upgrade key is the prefab name, replaced by the Upgrader's key when one exists, then
		// mapped through SkyRogueModLoader.GetAlias.
		string itemKey = prefab.name;
		if ( upgrader != null )
		{
			itemKey = upgrader.upgradePrefabKey;
		}

		itemKey = SkyRogueModLoader.GetAlias( itemKey );

		// Make sure to initialize this weapon's upgrade status.
		int currentLevel = 1;
		if ( globalProgress.upgrades.ContainsKey( itemKey ) )
		{
			currentLevel = globalProgress.upgrades[ itemKey ];
		}
		else
		{
			// An item seen for the first time is recorded at level 1 here, even if the purchase
			// below fails. It is only saved when an upgrade succeeds.
			globalProgress.upgrades[ itemKey ] = currentLevel;
		}

		WeaponUpgrader weaponUpgrader = prefab.GetComponent<WeaponUpgrader>();
		if ( weaponUpgrader != null )
		{
			int nextLevel = currentLevel + 1;
			// Level 1 buys upgradeCosts[0], since nextLevel 2 gives index 2 - 2 = 0. The range
			// check runs first, so a maxed item never reaches Buy and is never charged.
			int index = nextLevel - 2;
			if ( index < weaponUpgrader.upgradeStats.Count && globalProgress.Buy( weaponUpgrader.upgradeCosts[ index ], true ) )
			{
				globalProgress.upgrades[ itemKey ] = nextLevel;
				globalProgress.Save();
				TeamSettings.UpdateAllTeamSkinsInGUI();
				UnityEngine.Debug.LogFormat( "Upgraded {0} to {1}!", prefab.name, nextLevel );
				return true;
			}
		}
		else if ( upgrader != null )
		{
			int nextLevel = currentLevel + 1;
			int index = nextLevel - 2;
			if ( index < upgrader.GetTotalUpgradeLevels() && globalProgress.Buy( upgrader.upgradeCosts[ index ], true ) )
			{
				globalProgress.upgrades[ itemKey ] = nextLevel;
				globalProgress.Save();
				UnityEngine.Debug.LogFormat( "Upgraded {0} to {1}!", itemKey, nextLevel );
				return true;
			}
		}
		else
		{
			// With neither upgrader found, nothing is spent and false is returned.
			UnityEngine.Debug.LogError( "Tried to upgrade item with no upgrader: " + prefab.name );
		}

		return false;
	}

	public override void AltAction()
	{
		bool upgraded = UpgradeItem( choicePrefabs[ currentIndex ] );
		if ( upgraded )
		{
			// After a level change, visuals and overlays are rebuilt and the current choice is
			// reselected, so its stats and cost labels show the new level.
			SetupVisuals();
			UpdateChooserOverlays();
			SelectChoice( currentIndex );
			PlayUpgradeEffect();
		}
		else
		{
			PlayErrorEffect();
		}

		UpdateCashDisplay();
	}

	void PlayUpgradeEffect()
	{
		GUIAudio.Play( GUIAudioKey.Unlock );
		Instantiate( upgradeEffect, transform, false );
	}

	void PlayErrorEffect()
	{
		GUIAudio.Play( GUIAudioKey.Error );
		// Finishing any running tween first makes each shake start from the visual's resting
		// position.
		currentSelectedVisual.DOComplete();
		currentSelectedVisual.DOShakePosition( 0.3f, 0.1f, 100, 90, false, true );
	}

	public override void SelectChoice( int index )
	{
		base.SelectChoice( index );

		// With no choices, only the cost label is cleared; the stats labels keep their old text.
		if ( choicePrefabs.Count < 1 )
		{
			label_cost.text = string.Empty;
			return;
		}

		GameObject itemPrefab = choicePrefabs[ index ];

		Fighter fighter = itemPrefab.GetComponent<Fighter>();
		Weapon weapon = itemPrefab.GetComponent<Weapon>();
		if ( weapon != null )
		{
			// For a weapon, itemPrefab becomes its bullet, but item is still read from the weapon
			// object.
			itemPrefab = weapon.bulletPrefab;
		}

		AircraftItem item = null;
		if ( weapon != null )
		{
			item = weapon.GetComponent<AircraftItem>();
		}
		else
		{
			item = itemPrefab.GetComponent<AircraftItem>();
		}

		if ( item != null )
		{
			// label_loadoutStats comes from the base Chooser. A weapon appends guidance stats
			// below it, and a fighter clears it.
			label_loadoutStats.text = item.GetStats();
		}
		else if ( fighter == null )
		{
			UnityEngine.Debug.LogError( choicePrefabs[ index ].name + " is in the workshop, but has no AircraftItem component, and it's not a Fighter" );
		}

		if ( weapon != null )
		{
			label_stats.text = weapon.GetStats();
			label_loadoutStats.text += "\n" + weapon.GetGuidanceStats();
		}
		else if ( fighter != null )
		{
			label_stats.text = fighter.GetWorkshopStats();
			label_loadoutStats.text = string.Empty;
		}
		else
		{
			label_stats.text = string.Empty;
		}

		bool upgradeable = false;

		// Stays "----", with no upgrade preview, unless an upgrader reports a cost above 0.
		string upgradeCost = "----";

		if ( weapon != null )
		{
			WeaponUpgrader weaponUpgrader = item.GetComponent<WeaponUpgrader>();
			if ( weaponUpgrader != null )
			{
				// Weapon levels are looked up by the weapon's GameObject name, and the preview
				// compares the current data with the upgrade data for currentLevel + 1.
				int currentLevel = Upgrader.GetUpgradeLevel( weapon.gameObject.name );
				int upgradeCostInt = weaponUpgrader.GetUpgradeCost();
				if ( upgradeCostInt > 0 )
				{
					WeaponData currentWeaponData = new WeaponData( weapon );
					WeaponData upgradeWeaponData = weaponUpgrader.GetUpgradeData( 1, currentLevel + 1 );

					upgradeCost = upgradeCostInt.ToString();
					label_upgradeStats.text = WeaponData.GetUpgradeStats( currentWeaponData, upgradeWeaponData );

					upgradeable = true;
				}
			}
		}
		else if ( fighter != null )
		{
			AeroUpgrader aeroUpgrader = fighter.GetComponent<AeroUpgrader>();
			if ( aeroUpgrader != null )
			{
				int currentLevel = aeroUpgrader.GetUpgradeLevel();
				int upgradeCostInt = aeroUpgrader.GetUpgradeCost();
				if ( upgradeCostInt > 0 )
				{
					AeroData currentAeroData = new AeroData(fighter);
					UpgradeData upgradeAeroData = aeroUpgrader.GetUpgradeData(1, currentLevel + 1);

					upgradeCost = upgradeCostInt.ToString();
					label_upgradeStats.text = currentAeroData.GetUpgradeStats( currentAeroData, upgradeAeroData );

					upgradeable = true;
				}
			}
		}

		if ( !upgradeable )
		{
			label_upgradeStats.text = string.Empty;
		}



		// The quad tag draws an icon from material 1 of the TextMesh ahead of the cost.
		string cost = "<quad material=1 size=128 x=0 y=0 width=1 height=1/> " + upgradeCost;
		label_cost.text = cost;
	}

	void UpdateChoicePrefabs()
	{
		PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
		// This order sets the indices used everywhere else: starting weapons first, then unlocked
		// items by name, then available aircraft.
		choicePrefabs.Clear();

		foreach ( GameObject weaponPrefab in GameSettings.Instance.startingWeaponPrefabs )
		{
			choicePrefabs.Add( weaponPrefab );
		}

		foreach ( string weaponName in progress.unlockedItemNames )
		{
			GameObject weaponPrefab = AircraftItem.GetItemPrefab( weaponName );
			choicePrefabs.Add( weaponPrefab );
		}

		foreach ( GameObject fuselage in GameSettings.Instance.GetAvailableAeros() )
		{
			choicePrefabs.Add( fuselage );
		}
	}

	public void UpdateUnlockVisuals()
	{
	}

	public void UpdateChooserOverlays()
	{
		// Until the base Chooser is initialized, no overlays are touched.
		if ( !IsInitialized )
		{
			return;
		}

		foreach ( Transform overlay in spawnedOverlays )
		{
			if ( overlay != null )
			{
				Destroy( overlay.gameObject );
			}
		}

		spawnedOverlays.Clear();

		PlayerOptions options = GameSettings.GetSettings( playerNumber );
		Loadout currentLoadout = null;

		if ( options != null )
		{
			currentLoadout = options.GetCurrentLoadout();
		}

		for ( int i = 0; i < choicePrefabs.Count; ++i )
		{
			// Visuals are found as children of pivot named by their choice index. Each overlay is
			// placed at its visual's position but parented beside it rather than under it.
			Transform visual = pivot.Find( i.ToString() );
			GameObject prefab = choicePrefabs[ i ];

			if ( visual != null && currentLoadout != null && currentLoadout.Contains( prefab ) )
			{
				GameObject overlay = Instantiate( inLoadoutOverlayPrefab, visual.position, Quaternion.identity );
				overlay.transform.parent = visual.parent;

				spawnedOverlays.Add( overlay.transform );
			}
		}
	}

	public void UpdateCashDisplay()
	{
		PlayerPermanentProgress progress = GameSettings.Instance.PlayerPermanentData;
		int cash = progress.cash;

		PlayerProgress playerProgress = GameSettings.GetProgress( 1 );
		// This overwrites the permanent-data cash read above, so the label shows player 1's
		// progress cash.
		cash = playerProgress.cash;

		string cashText = string.Format( "{0}:\n<quad material=1 size=128 x=0 y=0 width=1 height=1/> {1}", Localization.Get( "current" ), cash );

		label_player_scrap.text = cashText;
	}

	void UpdateWeaponChoices( Chooser primaryChooser, Chooser[] secondaryWeaponChoosers, Chooser aeromodChooser )
	{
		List<GameObject> enabledWeapons = GameSettings.Instance.GetAvailableWeaponPrefabs();
		// Every available prefab must carry an AircraftItem; each one lands in at most one of the
		// three lists, by slot.
		List<GameObject> primaryWeapons = enabledWeapons.Where(item => item.GetComponent<AircraftItem>().slot == AircraftSlot.PrimaryWeapon).ToList();
		List<GameObject> secondaryWeapons = enabledWeapons.Where(item => item.GetComponent<AircraftItem>().slot == AircraftSlot.SecondaryWeapon).ToList();
		List<GameObject> aeromods = enabledWeapons.Where(item => item.GetComponent<AircraftItem>().slot == AircraftSlot.AeroMod).ToList();

		primaryChooser.choicePrefabs = primaryWeapons;
		primaryChooser.SetupVisuals();

		foreach( Chooser wepChooser in secondaryWeaponChoosers ) {
			// All secondary choosers share the same list instance.
			wepChooser.choicePrefabs = secondaryWeapons;
			wepChooser.SetupVisuals();
		}

		aeromodChooser.choicePrefabs = aeromods;
		aeromodChooser.SetupVisuals();
	}
}
