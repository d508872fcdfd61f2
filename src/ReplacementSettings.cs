/*
 * Stores a JSON-saved map from aircraft names to mod aircraft names under a fixed file name, and
 * resolves a name to a prefab from GameSettings.Instance.modAeros.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReplacementSettings : SerializedData.BaseData {
	const string defaultFilename = "ReplacementSettings.cfg.json";
	public Dictionary<string, string> aeros = new Dictionary<string, string>();

	public bool Save() {
		return SaveToFile(defaultFilename, null);
	}

	public static T Load<T>() {
		return LoadFromFile<T>(defaultFilename);
	}

	public GameObject GetPrefab(string aeroName) {
		if (aeros.ContainsKey(aeroName)) {
			string moddedName = aeros[aeroName];
			// Null when the mapped name matches no mod prefab, as well as when the name has no
			// mapping.
			GameObject result = GameSettings.Instance.modAeros.Find(x => x.name == moddedName);
			return result;
		}
		return null;
	}
}
