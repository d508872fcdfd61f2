/*
 * Asset that describes one kind of enemy: its prefab, AI prefab, loadout and spawning limits. It
 * also supplies the display name and can write that name onto spawned objects.
 */
using UnityEngine;

public class EnemyDescription : ScriptableObject {
	public GameObject prefab;
	public GameObject aiPrefab;
	
	public Loadout loadout;
	public int aeroUpgradeLevel;
	public int difficulty;
	public int maxPatrolSize;
	public int randomnessWeight = 10;

	public string shortName = string.Empty;
	public string tagName = string.Empty;
	
	public EnemyDescription() {} 
	
	/// <summary>
	/// The loadout is rebuilt with new Loadout from the source's loadout, not shared by reference.
	/// </summary>
	public EnemyDescription(EnemyDescription copy) {
		prefab = copy.prefab;
		aiPrefab = copy.aiPrefab;
		loadout = new Loadout(copy.loadout);
		difficulty = copy.difficulty;
		maxPatrolSize = copy.maxPatrolSize;
		shortName = copy.shortName;
		tagName = copy.tagName;
	}
	
	public bool isAirTarget {
		// Returns false when there is no prefab.
		get { return (prefab != null) ? Destroyable.IsAirTarget(prefab) : false; }
	}

	/// <summary>
	/// shortName plus tagName takes priority. Without a shortName, the Description is looked up on
	/// the prefab, then on its first child. For example, a Description name "Bandit" with tagName "
	/// 2" gives "Bandit 2".
	/// </summary>
	public string GetShortName() {
		if (!string.IsNullOrEmpty(shortName)) {
			return shortName + tagName;
		} else {
			Description d = this.prefab.GetComponent<Description>();
			if (d == null) {
				d = this.prefab.transform.GetChild(0).GetComponent<Description>();
			}
			if (d == null) {
				return "!ERROR no short name for " + this.prefab.name;
			}
			return d.shortName + tagName;
		}
	}

	public void SetShortName(GameObject obj) {

		// Does nothing unless shortName or tagName is set. shortName replaces the object's name,
		// and tagName is then appended to it.
		if (!string.IsNullOrEmpty(shortName) || !string.IsNullOrEmpty(tagName)) {
			Description d = obj.GetComponent<Description>();
			if (d == null) {
				d = obj.GetComponentInChildren<Description>();
			}
			if (d != null) {
				if (!string.IsNullOrEmpty(shortName)) {
					d.shortName = shortName;
				}
				if (!string.IsNullOrEmpty(tagName)) {
					d.shortName += tagName;
				}
			} else {
				Debug.LogError("Tried to apply custom shortName to object with no Description component: " + obj.name);
			}
		}
	}
	
	public static EnemyDescription GetEnemyDescription(string name) {
		if (string.IsNullOrEmpty(name))
			return null;
	
		// Looks up the asset at "Enemies/" followed by the name, with the ".asset" extension.
		return GameResources.Load("Enemies/" + name, ".asset") as EnemyDescription;
	}
	
	/// <summary>
	/// Allows spawning when difficulty ≤ levelDifficulty ≤ difficulty × maxPatrolSize. Difficulty 2
	/// with maxPatrolSize 3 allows levels 2 to 6.
	/// </summary>
	public bool CanSpawn(int levelDifficulty) {
		if (levelDifficulty < difficulty) {
			return false;
		}

		if (levelDifficulty > difficulty * maxPatrolSize) {
			return false;
		}
		return true;
	}
}
