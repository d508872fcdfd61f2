using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Weapon))]
public class WeaponUpgrader : MonoBehaviour
{
	[EnumList(typeof(UpgradeLevels))]
	public List<WeaponData> upgradeStats;

	[EnumList(typeof(UpgradeLevels))]
	public List<int> upgradeCosts;

	private Weapon _host;
	private Weapon host
	{
		get
		{
			if (_host == null)
			{
				_host = GetComponent<Weapon>();
			}
			return _host;
		}
	}

	public int level = 1;

	public bool UpgradeComplete
	{
		get; private set;
	}

	/// <summary>
	/// For the player, the saved level replaces the serialized level.
	/// </summary>
	public void Start()
	{
		int startLevel = level;

		// Kinda hacky way to get the saved progress, but I don't want to
		// rework all of the upgrade/giving stuff at the moment
		var myFighter = host.owner;

		// Assumes the owner is already set.
		if (Director.Instance.IsPlayer(myFighter.gameObject))
		{
			var savedUpgrades = GameSettings.GetProgress(1).upgrades;

			if (savedUpgrades.ContainsKey(host.gameObject.name))
			{
				startLevel = savedUpgrades[host.gameObject.name];
			}
		}
		
		UpgradeToLevel(startLevel);
	}

	/// <summary>
	/// Gets the cost of upgrading to a certain level. Starts at 2 because level 1 is free. If level goes out of range,
	/// returns -1.
	/// </summary>
	/// <param name="level">Level.</param>
	public int GetUpgradeCost(int level = -1)
	{
		if (level <= -1)
		{
			level = Upgrader.GetUpgradeLevel(host.gameObject.name) + 1;
		}

		// Costs list starts at level 2, so index 0 is level 2.
		int index = level - 2;
		if (index >= 0 && index < upgradeCosts.Count)
		{
			return upgradeCosts[index];
		}

		return -1;
	}

	/// <summary>
	/// Sums steps oldLevel..newLevel inclusive, skipping levels under 2 or past the list.
	/// </summary>
	public WeaponData GetUpgradeData(int oldLevel, int newLevel)
	{
		WeaponData combined = new WeaponData();
		// Example: old 1, new 3 adds steps 2 and 3 (indices 0 and 1).
		for (int i = oldLevel; i <= newLevel; ++i)
		{
			int index = i - 2;
			if (index < 0 || index >= upgradeStats.Count)
			{
				continue;
			}

			var stat = upgradeStats[index];

			combined += stat;
		}

		return combined;
	}

	public void UpgradeToLevel(int newLevel)
	{
		// Applies once only; later calls, including SpawnWeapons after Start, are ignored.
		if (UpgradeComplete)
		{
			return;
		}

		host.ApplyUpgrade(GetUpgradeData(level, newLevel));

		level = newLevel;

		UpgradeComplete = true;
	}
}
