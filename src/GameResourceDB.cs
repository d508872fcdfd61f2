/*
 * Indexes assets by name once Init runs; Init throws on a duplicate name and LoadAssetRaw on an
 * unknown one.
 */
using UnityEngine;
using System.Collections.Generic;

// flat asset system right here holy moly
public class GameResourceDB {
	public List<Object> assets;

	private Dictionary<string, Object> assetDb = new Dictionary<string, Object>();

	public void Init() {
		foreach (var asset in assets) {
			assetDb.Add(asset.name, asset);
		}
	}

	public Object LoadAssetRaw(string name) {
		return assetDb[name];
	}
}
