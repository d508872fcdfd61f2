/*
 * Holds a weapon's tunable stats as plain serializable numbers. The stats can be read off a Weapon
 * and its bullet prefab, or converted from CustomWeaponData. They can also be summed field by
 * field, which is how upgrade deltas stack. GetUpgradeStats adds an upgrade to a base and turns
 * the result into one text line per shown stat, with an empty line where nothing changed.
 */
using System.Text;
using UnityEngine;
using SkyRogueModTool;
using System;
using Object = UnityEngine.Object;

[Serializable]
public class WeaponData : UpgradeData
{
	public int maxClipSize;
	public int maxAmmo;
	public float rate;
	public float reloadRate;
	public float accuracy;
	public int damage;
	public int range;
	public float speed;
	public int mirvCount;
	[HideInInspector]
	public int mirvDamage;
	public float targetCone;

	public bool isSpecial;

	public WeaponData()
	{

	}

	/// <summary>
	/// Copies stats from the weapon and its bullet prefab. If the bullet carries its own Weapon, it
	/// is a splitting shot: that sub-weapon's clip size is read as the sub-projectile count, and
	/// its bullet's damage as the per-sub-projectile damage.
	/// </summary>
	public WeaponData(Weapon baseWeapon)
	{
		maxClipSize = baseWeapon.maxClipSize;
		maxAmmo = baseWeapon.maxAmmo;
		accuracy = baseWeapon.accuracy;
		reloadRate = baseWeapon.reloadRate;
		rate = baseWeapon.rate;

		if (baseWeapon.bulletPrefab == null)
		{
			Debug.LogError("Weapon has a null bullet prefab: " + baseWeapon.name);
		}

		var bullet = baseWeapon.bulletPrefab.GetComponent<Bullet>();
		damage = bullet.damage;
		range = (int)bullet.range;
		speed = bullet.speed;

		var subWeapon = bullet.GetComponent<Weapon>();
		if (subWeapon != null)
		{
			mirvCount = subWeapon.maxClipSize;
			var baseSubBullet = subWeapon.bulletPrefab.GetComponent<Bullet>();
			if (baseSubBullet != null)
			{
				mirvDamage = baseSubBullet.damage;
			}
		}

		var guided = bullet.GetComponent<GuidedMissile>();
		if (guided != null)
		{
			targetCone = guided.targettingCone;
		}

		AircraftItem item = baseWeapon.GetComponent<AircraftItem>();
		if (item != null)
		{
			isSpecial = item.slot == AircraftSlot.Special;
		}
	}

	static public implicit operator WeaponData(CustomWeaponData m)
	{
		WeaponData newData = new WeaponData();
		newData.maxClipSize = m.maxClipSize;
		newData.maxAmmo = m.maxAmmo;
		newData.rate = m.rate;
		newData.reloadRate = m.reloadRate;
		newData.accuracy = m.accuracy;
		newData.damage = m.damage;
		newData.range = m.range;
		newData.speed = m.speed;
		newData.mirvCount = m.mirvCount;
		newData.mirvDamage = m.mirvDamage;
		newData.targetCone = m.targetCone;
		newData.isSpecial = m.isSpecial;

		return newData;
	}

	/// <summary>
	/// Adds every numeric field, so an upgrade entry acts as a delta (damage 10 plus 5 gives 15),
	/// and isSpecial is true if either side is. A null operand returns the other operand itself,
	/// not a new object.
	/// </summary>
	static public WeaponData operator +(WeaponData w1, WeaponData w2)
	{
		if (w1 == null)
		{
			return w2;
		}

		if (w2 == null)
		{
			return w1;
		}

		WeaponData newData = new WeaponData();
		newData.maxClipSize = w1.maxClipSize + w2.maxClipSize;
		newData.maxAmmo = w1.maxAmmo + w2.maxAmmo;
		newData.rate = w1.rate + w2.rate;
		newData.reloadRate = w1.reloadRate + w2.reloadRate;
		newData.accuracy = w1.accuracy + w2.accuracy;
		newData.damage = w1.damage + w2.damage;
		newData.range = w1.range + w2.range;
		newData.speed = w1.speed + w2.speed;
		newData.mirvCount = w1.mirvCount + w2.mirvCount;
		newData.mirvDamage = w1.mirvDamage + w2.mirvDamage;
		newData.targetCone = w1.targetCone + w2.targetCone;
		newData.isSpecial = w1.isSpecial || w2.isSpecial;

		return newData;
	}

	/// <summary>
	/// Emits lines in a fixed order: clip (or total ammo for special weapons), damage or
	/// sub-projectile count, range, speed, then reload. Float stats are truncated to int before
	/// comparing, so speed 12.2 raised to 12.8 shows as unchanged.
	/// </summary>
	static public string GetUpgradeStats(WeaponData data, WeaponData upgrade)
	{
		WeaponData baseData = data + upgrade;

		StringBuilder builder = new StringBuilder();
		bool isSpecial = data.isSpecial || baseData.isSpecial;

		int clipSize = isSpecial ? data.maxAmmo : data.maxClipSize;
		int afterClipSize = isSpecial ? baseData.maxAmmo : baseData.maxClipSize;
		AddUpgradeStat(builder, clipSize, afterClipSize);

		// Shown as count x damage, such as "-> 3x20", only when the upgraded count is positive and
		// differs from the base.
		if (baseData.mirvCount > 0 && data.mirvCount != baseData.mirvCount)
		{
			string differenceString = "-> {0}x{1}\n";
			builder.AppendFormat(differenceString, baseData.mirvCount, baseData.mirvDamage);
		}
		else
		{
			AddUpgradeStat(builder, data.damage, baseData.damage);
		}

		AddUpgradeStat(builder, data.range, baseData.range);
		AddUpgradeStat(builder, (int)data.speed, (int)baseData.speed);
		AddUpgradeStat(builder, (int)data.reloadRate, (int)baseData.reloadRate);

		return builder.ToString();
	}

	/// <summary>
	/// Writes "-&gt; new" when the value changed and an empty line otherwise, so each stat keeps
	/// its own line position.
	/// </summary>
	static private void AddUpgradeStat(StringBuilder builder, int stat, int upgradeStat)
	{
		string differenceString = "-> {0}\n";
		if (upgradeStat != stat)
		{
			builder.AppendFormat(differenceString, upgradeStat);
		}
		else
		{
			builder.Append("\n");
		}
	}
}
