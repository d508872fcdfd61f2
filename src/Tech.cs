using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public enum TechLevelProgressionType {
	Arithmetic,	//adds a fixed value
	Geometric,	//multiples the previous value (i.e. exponential)
}

public class Tech : ScriptableObject {
	public bool enabled = true;
	public int sortOrder;
	public GameObject prefab;
	public Dictionary<ResourceType, int> requiredResources; //how many of these resources does it cost to invest in this
	public List<Tech> prereqs;
	public List<ResourceType> resources; //how many of the various resource does researching this generate
	public List<int> resourceCost;
	public bool requiresGameBeaten; //don't show in list of upgrades until the game is beaten

	//Tech Tree Functions

	public static Tech GetTech(string techName) {
		if (string.IsNullOrEmpty(techName)) {
			return null;
		}
		Tech tech = GameResources.Load("Techs/" + techName, ".asset") as Tech;
		if (tech == null || !tech.enabled) {
			return null;
		}
		return tech;
	}

	public static List<Tech> GetAllTechs() {
		var techs = new List<Tech>();
		
		UnityEngine.Object[] list = GameResources.LoadAll("Techs");
		for (int i = 0; i < list.Length; i++) {
			Tech t = list[i] as Tech;
			if (t != null && t.enabled) {
				techs.Add(t);
			}
		}
		
		// Sort order ties keep no fixed relative order, since List.Sort is not stable.
		techs.Sort(TechSortComparer);
		
		return techs;
	}

	public static List<Tech> GetBaseGameTechs() {
		List<Tech> techs = GetAllTechs();
		// Keeps only techs available without beating the game.
		techs.RemoveAll(x => {
			bool other = true;
			return x.requiresGameBeaten == other;
		});
		return techs;
	}

	public static int TechSortComparer(Tech a, Tech b) {
		if (a == null || b == null) {
			return 0;
		}
		if (a.sortOrder < b.sortOrder) {
			return -1;
		} else if (a.sortOrder > b.sortOrder) {
			return 1;
		}
		return 0;
	}

	public static List<Tech> GetResearchableTechs(PlayerPermanentProgress progress) {
		List<Tech> techs = Tech.GetAllTechs();
		
		techs.RemoveAll(x => {
			return Tech.CanBeResearched(x, progress) == false;
		});
		
		return techs;
	}

	public static bool CanBeResearched(Tech choice, PlayerPermanentProgress progress) {
		// Checks run cheapest first: game-beaten gate, already owned, then every prerequisite must
		// be owned.
		if (choice.requiresGameBeaten && !progress.gameBeaten) { //some techs just can't be researched until after the game has been won
			return false;
		}
		
		var techs = progress.GetTechs();
		if (techs.Contains(choice)) {//don't offer those we already have
			return false;
		}
		
		for (int j = 0; j < choice.prereqs.Count; j++) { //if we don't have a prereq ignore this item
			var prereq = choice.prereqs[j];
			
			if (!techs.Contains(prereq)) {
				return false;
			}
		}
		
		return true;
	}

	public static List<Tech> DrawRandomTechs(List<Tech> choices, List<Tech> owned, int drawCount) {
		// Modifies the caller's choices list in place, unlike GetRemainingTechs which works on a
		// copy.
		choices.RemoveAll(x => {
			return owned.Contains(x);
		});
		
		var filtered = new List<Tech>();
		
		return filtered;
	}

	public static List<Tech> GetRemainingTechs(List<Tech> choices, List<Tech> owned) {
		var remaining = Utils.CopyList(choices);
		
		remaining.RemoveAll(x => {
			return owned.Contains(x);
		});
		
		return remaining;
	}

	//TECH NODE LEVEL CURVE TYPES

	public static int[] GenerateTechLevelCurve(TechLevelProgressionType techLevelProgressionType, int techLevelProgressionAmount) {
		// With N techs the curve has N+1 entries; arithmetic step 2 gives 0, 2, 4, 6...
		int numTechs = GetAllTechs().Count + 1; //+1 so that there is always room to place the maximum level value at the end
		int[] array = new int[numTechs];
		int curVal = 0;
		for (int i = 0; i < numTechs; i++) {
			array[i] = curVal;
			if(techLevelProgressionType == TechLevelProgressionType.Arithmetic) {
				curVal = array[i]+techLevelProgressionAmount;
			}else if(techLevelProgressionType == TechLevelProgressionType.Geometric) {
				// Starting from zero, doubling keeps every entry at zero.
				curVal = array[i]*2;
			}

		}
		return array;
	}

	static int[] techLevelCurve = null;

	public static int GetTechPointsForLevel(int level) {
		if (techLevelCurve == null) {
			techLevelCurve = Tech.GenerateTechLevelCurve(TechLevelProgressionType.Arithmetic, 2);
		}
		// Levels past the end clamp to the final, highest value.
		if (level >= techLevelCurve.Length) {
			return techLevelCurve[techLevelCurve.Length-1];
		}
		return techLevelCurve[level];
	}

	public static int GetLevel(int techPoints) {
		if (techLevelCurve == null) {
			techLevelCurve = Tech.GenerateTechLevelCurve(TechLevelProgressionType.Arithmetic, 2);
		}
		for (int i = 0; i < techLevelCurve.Length; i++) {
			// Returns the last level whose threshold is reached, e.g. 5 points on 0,2,4,6 gives
			// level 2; points below zero would give -1.
			if (techPoints < techLevelCurve[i]) {
				return i-1;
			}
		}
		// Points at or above the last threshold return the highest
		// index.
		return techLevelCurve.Length - 1;
	}
}
