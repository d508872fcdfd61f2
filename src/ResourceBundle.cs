/*
 * A ScriptableObject asset stores named Unity objects so they can be fetched by path string. Keys
 * are lowercased when added, and callers' paths are lowercased on lookup, so matching ignores
 * case. Load returns the single object whose key equals the path. LoadAll returns every object
 * whose key starts with the path and casts to the requested type.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

[Serializable]
public class ResourceDB {
	/// <summary>
	/// Parallel lists because Unity serialization does not handle dictionaries; Keys[i] pairs with
	/// Values[i].
	/// </summary>
	public List<string> Keys = new List<string>();
	public List<Object> Values = new List<Object>();

	public ResourceDB() {}
	
	public ResourceDB(Dictionary<string, Object> dict) {
		Keys.Clear();
		Values.Clear();
		foreach (var key in dict.Keys) {
			Add(key, dict[key]);
		}
	}
	
	public void Add(string key, Object value) {
		Keys.Add(key.ToLower());
		Values.Add(value);
	}
	
	public Object this[string key] {
		get {
			// Linear search with no lowercasing here, so the key must already be lowercase;
			// ResourceBundle.Get lowercases before calling.
			var index = Keys.IndexOf(key);
			if (index < 0) {
				return null;
			}
			return Values[index];
		}
	}
}

public class ResourceBundle : ScriptableObject {
	[SerializeField]
	private ResourceDB assetDB;
	
	public string rootPath = "Resources/";
	
	private Object Get(string path) {
		return assetDB[path.ToLower()];
	}
	
	public void Init(Dictionary<string, Object> assetDB) {
		this.assetDB = new ResourceDB(assetDB);
	}
	
	public Object Load(string path) {
		return Get(path);
	}
	
	public T Load<T>(string path) where T : Object {
		return Get(path) as T;
	}
	
	public List<Object> LoadAll(string path) {
		return LoadAll<Object>(path);
	}
	
	public List<T> LoadAll<T>(string path) where T : Object {
		var list = new List<T>();
		path = path.ToLower();
		foreach (var key in assetDB.Keys) {
			// Prefix match: a path of "ui/" returns objects keyed "ui/icons/a" and "ui/b".
			if (key.StartsWith(path)) {
				var asset = assetDB[key] as T;
				if (asset != null) {
					list.Add(asset);
				}
			}
		}
		return list;
	}
}
