/*
 * Clones base materials once per team palette or decal texture at Awake, builds one inactive
 * impact-effect copy per team, pools the effects, and exposes the component through a static
 * Instance. The skin methods push a main material and a decal material onto an object by swapping
 * any renderer material whose name contains "palette" or "decal". UpdateTeamMaterials replaces a
 * team's stored pair and reapplies it to every Destroyable of that team found in the scene.
 */
using UnityEngine;

public class TeamSettings : MonoBehaviour {
	public int numberOfPlayers = 3;

	public Material baseTeamMaterial;
	public Material baseDecalMaterial;
	public Material baseContrailMaterial;

	public GameObject baseImpactEffectPrefab;

	public Texture2D[] teamPalettes;
	
	public Texture2D[] teamDecals;

	public GameObject[] impactEffectPrefabs;

	public GameObject criticalEffectPrefab;

	public Material[] teamMaterials { get; private set; }
	public Material[] teamDecalMaterials { get; private set; }

	/// <summary>
	/// Holds whichever TeamSettings ran Awake last, and stays null until one has.
	/// </summary>
	private static TeamSettings singleton;

	void Awake() {
		singleton = this;

		teamMaterials = generateTeamMaterials();
		teamDecalMaterials = GenerateMaterials(baseDecalMaterial, teamDecals);

		// Must follow generateTeamMaterials, because it sizes and colours the impact copies from
		// teamMaterials.
		GenerateImpactPrefabs();
		// If the base impact prefab is null, this pools whatever array was assigned in the
		// inspector, skipping null entries.
		foreach (GameObject go in impactEffectPrefabs) {
			if (go != null) {
				go.CreatePool();
			}
		}
		if (criticalEffectPrefab != null) {
			criticalEffectPrefab.CreatePool();
		}
	}

	public static TeamSettings Instance {
		get {
			return singleton;
		}
	}

	Material[] generateTeamMaterials() {
		Material[] materials = new Material[teamPalettes.Length];
		for (int i = 0; i < materials.Length; i++) {
			materials[i] = new Material(baseTeamMaterial);
			// The "palette" in the name lets SetSkin later recognise these materials as
			// replaceable.
			materials[i].name = "palette_team_" + i;
			materials[i].mainTexture = teamPalettes[i];
		}
		return materials;
	}

	void GenerateImpactPrefabs() {
		if (baseImpactEffectPrefab == null) {
			Debug.LogError("TeamSettings: Can't generate impact prefabs: baseImpactEffectPrefab is null");
			return;
		}
		GameObject[] prefabs = new GameObject[teamMaterials.Length];
		for (int i = 0; i < prefabs.Length; i++) {
			GameObject go = Instantiate(baseImpactEffectPrefab);
			go.transform.SetParent(transform);
            // Copy i uses team i's palette, so impactEffectPrefabs lines up with team indices.
            go.GetComponent<ParticleSystem>().GetComponent<Renderer>().sharedMaterial = teamMaterials[i];

			// The inactive copy serves as the pool template without showing in the scene.
			go.SetActive(false);

			prefabs[i] = go;
		}
		impactEffectPrefabs = prefabs;
	}

	/// <summary>
	/// A null texture array gives a null result. A null texture entry gives a null material, which
	/// SetSkin treats as "no decal" and answers by disabling matching renderers.
	/// </summary>
	Material[] GenerateMaterials(Material baseMaterial, Texture2D[] textures) {
		if (textures == null) {
			return null;
		}
		Material[] materials = new Material[textures.Length];
		for (int i = 0; i < materials.Length; i++) {
			if (textures[i] != null) {
				materials[i] = new Material(baseMaterial);
				materials[i].name = "decal_team_" + i;
				materials[i].mainTexture = textures[i];
			} else {
				materials[i] = null;
			}
		}
		return materials;
	}

	public void SetTeamMaterial(GameObject obj, int team) {
		// The team must be a valid index into both teamMaterials and teamDecalMaterials.
		SetSkin(obj, teamMaterials[team], teamDecalMaterials[team]);
	}

	public void SetSkin(GameObject obj, GameObject skinPrefab) {
		Material skinMat = PrefabUtils.GetSkinMaterial(skinPrefab);
		Material decalMat = PrefabUtils.GetDecalMaterial(skinPrefab);
		SetSkin(obj, skinMat, decalMat);
	}

	public void SetSkin(GameObject obj, Material mat, Material decalMat) {
		//set main material
		if (obj.GetComponent<Renderer>() != null) {
			obj.GetComponent<Renderer>().sharedMaterial = mat;
		}

		// The parent's renderer also gets the main material, but only the parent's, not further
		// ancestors.
		if (obj.transform.parent != null && obj.transform.parent.GetComponent<Renderer>() != null) {
			obj.transform.parent.GetComponent<Renderer>().sharedMaterial = mat;
		}
		
		//find/set decals
		var meshRendereres = obj.GetComponentsInChildren<MeshRenderer>();
		for (int j = 0; j < meshRendereres.Length; j++) {
			var mr = meshRendereres[j]; //grab a mesh renderer
			
			bool changed = false; //keep track of whether we replaced a material for this renderer, so we can swap out the entire list if so
			var materials = mr.sharedMaterials; //grab a list of materials
			
			for (int k = 0; k < materials.Length; k++) { //go through all the materials
				var material = materials[k];

				if (material == null) { //ignore missing ones
					Debug.LogError("Missing material on : " + mr.name);
					continue;
				}
				
				// Both checks run, so a material named like "palette_decal" ends up as the decal
				// material when one is given.
				if (material.name.Contains("palette")) { //replace the team material
					materials[k] = mat;
					changed = true;
				}
				
				if (material.name.Contains("decal")) { //replace the decal
					if (decalMat != null) {
						mr.enabled = true; //make sure the component is enabled
						materials[k] = decalMat;
						changed = true;
					} else {
						// The renderer is hidden rather than left showing the old decal.
						mr.enabled = false;
					}
				}
			}
			
			if (changed) { //update the list of materials for this renderer
				// The sharedMaterials getter returns a copy, so the edits take effect only when
				// the array is assigned back.
				mr.sharedMaterials = materials;
			}
		}
	}
	
	//use this when your team material/paint job has been chosen
	//this will update any existing objects that are visible in the scene
	public void SetTeamSkin(int team, GameObject currentSkin , Transform playerAirCarrier = null) {
		Material skinMat = PrefabUtils.GetSkinMaterial(currentSkin);
		Material decalMat = PrefabUtils.GetDecalMaterial(currentSkin);
		// The stored team materials are changed first, then the carrier, which may not be a
		// Destroyable of that team, is skinned directly.
		UpdateTeamMaterials(team, skinMat, decalMat);

		if (playerAirCarrier != null) {
			SetSkin(playerAirCarrier.gameObject, skinMat, decalMat);
		}
	}

	public void UpdateTeamMaterials(int team, Material newMaterial, Material newDecalMaterial) {
		//Update our list with the new requested materials
		teamMaterials[team] = newMaterial;
		// The arrays are changed in place, so later SetTeamMaterial calls for this team use the
		// new pair.
		teamDecalMaterials[team] = newDecalMaterial;
		
		//find any existing objects and update their materials
		Destroyable[] destroyables = FindObjectsOfType<Destroyable>();
		foreach (var d in destroyables) {
			if (d.team == team) {
				SetTeamMaterial(d.gameObject, team);
			}
		}
	}

	/// <summary>
	/// Static, so it runs even when no TeamSettings instance exists, refreshing each workshop,
	/// campaign menu and slot assigner currently found.
	/// </summary>
	public static void UpdateAllTeamSkinsInGUI() {
		WorkshopChooser[] workshops = FindObjectsOfType<WorkshopChooser>();
		for (int j = 0; j < workshops.Length; j++) {
			workshops[j].SetupVisuals();
			workshops[j].UpdateUnlockVisuals();
			workshops[j].UpdateCashDisplay();
		}
        
        CampaignMenu[] campaigns = FindObjectsOfType<CampaignMenu>();
		for (int j = 0; j < campaigns.Length; j++) {
			campaigns[j].UpdateGUI();
		}

        GUISlotAssigner[] assignGUIs = FindObjectsOfType<GUISlotAssigner>();
        for (int j = 0; j < assignGUIs.Length; j++) {
            assignGUIs[j].RefreshSlotVisuals();
        }
    }
}
