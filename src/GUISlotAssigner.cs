/*
 * Lets a player pick the item in each loadout slot of the currently chosen fighter and shows the
 * result. When the panel gains focus, it loads the saved loadout for that fighter. If there is
 * none, it builds a default and trims it to fit the chassis. It then draws the slot icons, the
 * preview model and the avionics and payload readouts. Choosing a slot fills a separate chooser
 * with items that fit and hands focus to it. Confirming tests a copy of the loadout, and commits
 * and saves it only if it still fits and keeps a weapon, then returns focus to the menu
 * controller.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using DG.Tweening;
using System.Linq;

public class GUISlotAssigner : MonoBehaviour {
	public MenuController controller;
	public FighterChooser fighterChooser;
	public Chooser selectedSlotChooser;
	public GUITemplate loadoutInfo;
	public GameObject emptyItem;
	public GameObject defaultSkin;
	public AudioClip openChooserSound;
	public AudioClip addComponentSound;
	public AudioClip removeComponentSound;
	public Transform fighterGraphics;
	public Transform clearButtonInstruction;

	/// <summary>
	/// Loadout being edited. AssignItemToSlot replaces it wholesale on a successful change and
	/// saves it under playerNumber.
	/// </summary>
	public Loadout loadout;
	/// <summary>
	/// Slot index that the next assignment writes to. It is set by ActivateSlotChooser or by a
	/// selected control whose argument is numeric.
	/// </summary>
	private int currentSlot;

	private GameObject fighterPrefab;
	private Chooser chooser;
	private Mesh currentFighterMesh;

	private int playerNumber = 1;//in the shop, only player 1 assigns loadouts

	private void Awake() {
		clearButtonInstruction.gameObject.SetActive(false);
	}

	void Start() {
		// The player number comes from the fighter chooser's controls when present, otherwise from
		// a HackMenuPlayer found under this object's root. This field is the number loadouts are
		// saved under.
		if (fighterChooser.controls != null) {
			playerNumber = fighterChooser.controls.playerNumber;
		} else {
			playerNumber = HackMenuPlayer.GetPlayerNumber (transform);
		}

		controller.onControlSelected += OnControlSelected;
	}

	void OnGUIFocus() {
		StartCoroutine (Focus ());
	}

	public IEnumerator Focus() {
		// Waits until the end of the frame before reading the chooser's current selection, so
		// selection changes made earlier in that frame are picked up.
		yield return Utils.waitForEndOfFrame;

		OnFighterChanged (fighterChooser.currentSelectedPrefab);
		clearButtonInstruction.gameObject.SetActive (true);
	}

	void OnGUILoseFocus() {
		clearButtonInstruction.gameObject.SetActive (false);
	}

	public void RefreshSlotVisuals() {
		for (int i = 0; i < loadout.slotPrefabs.Count; i++) {
			GameObject prefab = loadout.slotPrefabs[i];
			// Slot controls are found by name with a one-based suffix, so index 0 maps to
			// controls/slot_1. Slots without a matching control are skipped.
			Transform slot = transform.Find("controls/slot_" + (i+1));

			if (slot != null) {
				SetupVisuals(slot, prefab);
			}
		}
	}

	void OnLaunch() {
		//destroy the graphics preview so it doesn't take up memory resources
		foreach (Transform g in fighterGraphics) {
			Destroy(g.gameObject);
		}
	}

	void OnFighterChanged(GameObject currentSelectedPrefab) {
		// Work happens only when the fighter differs from the last one handled, so refocusing on
		// the same fighter keeps the loadout already in memory.
		if (fighterPrefab != currentSelectedPrefab) {
			fighterPrefab = currentSelectedPrefab;

			//load loadout preferences
			int playerNumber = 1;
			// Same lookup as Start, but it falls back to the campaign menu, then to 1. This local
			// number is used only for loading; saving uses the field set in Start.
			if (fighterChooser.controls != null) {
				playerNumber = fighterChooser.controls.playerNumber;
			} else if (fighterChooser.parentMenu != null) {
				playerNumber = fighterChooser.parentMenu.GetComponent<CampaignMenu>().playerNumber;
			}

			loadout = Loadout.Load(playerNumber, fighterPrefab.name);
			if (loadout == null) {
				//create the default loadout
				loadout = new Loadout(GameSettings.Instance.defaultLoadout);
				loadout.aeroPrefab = Loadout.GetAeroPrefab(fighterPrefab.name);
				LoadoutChassis chassis = fighterPrefab.GetComponent<LoadoutChassis>();

				//default skin
				if (!string.IsNullOrEmpty(chassis.defaultSkinName)) {
					GameObject skin = ModLoader.GetPrefab(chassis.defaultSkinName);
					if (skin != null) {
						loadout.slotPrefabs[5] = skin;
					}
				}

				// Clears slots from the highest index downward, one per pass, until the loadout
				// fits the chassis payload and avionics limits or every slot is null. For example,
				// if emptying the top two slots is enough, only indices Count-1 and Count-2 become
				// null.
				for (int i = loadout.slotPrefabs.Count - 1; !loadout.isValid(chassis.basePayload, chassis.baseAvionics) && i >= 0; i--) {
					//remove the unsupported weapons
					loadout.slotPrefabs[i] = null;
				}
			}

			// The preview model is built from the skin slot's prefab.
			GameObject aeroPrefab = loadout.slotPrefabs[5];

			FighterChooser.CreateAeroPrefabVisual(fighterPrefab, fighterGraphics, aeroPrefab);

			//update items
			SetupVisuals();
			UpdateChassisInfo();
			Debug.Log("Updated GUISlotAssigner fighter: " + fighterPrefab.name);
		}
	}

	void OnControlSelected(Transform nextControl) {
		GUIControl guiControl = nextControl.GetComponent<GUIControl>();

		int nextSlot = -1;
		if (int.TryParse(guiControl.argument, out nextSlot)) {
			currentSlot = nextSlot;
		}
	}

	private void UpdateChassisInfo() {
		GameObject selectedFighter = fighterChooser.currentSelectedPrefab;

		LoadoutChassis chassis = selectedFighter.GetComponent<LoadoutChassis>();
		Description description = selectedFighter.GetComponent<Description>();

		// Example: base avionics 10 and a loadout total of 7 give "7 / 10" and "(3)". A loadout
		// over the limit shows a negative free value.
		var eventArgs = new Hashtable {
			{"chassis", string.Format("{0}\n{1}", description.shortName, description.localizedFullName)},
			{"avionics_max", string.Format("{0} / {1}", loadout.TotalAvionics, chassis.baseAvionics)},
			{"avionics_free", string.Format("({0})", chassis.baseAvionics - loadout.TotalAvionics)},
			{"payload_max", string.Format("{0} / {1}", loadout.TotalPayload, chassis.basePayload)},
			{"payload_free", string.Format("({0})", chassis.basePayload - loadout.TotalPayload)},
			{"chassis_stats", string.Empty},
		};
		loadoutInfo.SendMessage("OnUpdateGUI", eventArgs);

		//update meters
		Transform avionicsMeter = loadoutInfo.transform.Find("bar_avionics");
		Transform payloadMeter = loadoutInfo.transform.Find("bar_payload");


		// The float cast keeps the ratio fractional, so 7 of 10 gives a bar of 0.7 instead of
		// integer division's 0.
		float avionicsSize = loadout.TotalAvionics / (float)chassis.baseAvionics;
		float payloadSize = loadout.TotalPayload / (float)chassis.basePayload;
		Telemetry.UpdateBar(avionicsMeter, avionicsSize);
		Telemetry.UpdateBar(payloadMeter, payloadSize);
	}

	void ActivateSlotChooser(string slotName) {
		// Slot names are numeric strings, and a non-numeric name throws here. The parsed index
		// picks the allowed item type from the fighter's WeaponSpawner.
		int slot = int.Parse(slotName);
		currentSlot = slot;

		WeaponSpawner wep = fighterPrefab.GetComponent<WeaponSpawner>();
		AircraftSlot chooserSlot = wep.staticSlotTypes[slot];
		PopulateChooser(selectedSlotChooser, chooserSlot);

		//move chooser cursor if there is a currently assigned weapon
		if (slot >= 0 && slot < 7) {
			GameObject wep2 = loadout.slotPrefabs[slot];
			if (wep2 != null) {
				selectedSlotChooser.currentSelectedPrefab = wep2;
			}
		}


		//show the chooser
		controller.GetComponent<AudioSource>().PlayOneShot(openChooserSound);
		// The chooser is activated and focused before the menu controller loses focus, handing
		// input from the controller to the chooser.
		selectedSlotChooser.gameObject.SetActive(true);
		selectedSlotChooser.SendMessage("OnGUIFocus");
		controller.OnGUILoseFocus();
	}

	public bool AssignItemToSlot() {
		GameObject itemPrefab = selectedSlotChooser.currentSelectedPrefab;

		return AssignItemToSlot(itemPrefab);
	}

	private bool AssignItemToSlot(GameObject itemPrefab) {
		bool success = true;
		Debug.Log("assign item to slot: " + itemPrefab.name);

		//create a new copy of the loadout
		Loadout loadout2 = new Loadout(this.loadout);

		// The chooser's "none" entry is the emptyItem placeholder, and it is stored as null so the
		// slot reads as empty.
		if (itemPrefab == emptyItem) {
			//clear the slot
			itemPrefab = null;
		}

		//assign the item to the slot
		loadout2.slotPrefabs[currentSlot] = itemPrefab;

		LoadoutChassis chassis = fighterPrefab.GetComponent<LoadoutChassis>();
		// The capacity test runs only when an item is placed, so clearing a slot never fails it.
		// Clearing can still fail the next check if it removes the last weapon.
		if (chassis != null && itemPrefab != null && !loadout2.isValid(chassis.basePayload, chassis.baseAvionics)) {
			//can't put the item on the loadout
			success = false;

			//shake the visual
			GUIAudio.Play(GUIAudioKey.Error);
			// DOComplete first finishes any running tween on the visual, so a quick second failure
			// starts its 0.3 s shake from the settled position instead of stacking offsets.
			selectedSlotChooser.currentSelectedVisual.DOComplete();
			selectedSlotChooser.currentSelectedVisual.DOShakePosition(0.3f, 0.1f, 100, 90.0f);
		} else if (!loadout2.HasWeapon()) {
			//can't remove the last weapon
			success = false;

			//shake the visual
			GUIAudio.Play(GUIAudioKey.Error);
			selectedSlotChooser.currentSelectedVisual.DOComplete();
			selectedSlotChooser.currentSelectedVisual.DOShakePosition(0.3f, 0.1f, 100, 90.0f);
		} else {
			//Commit the loadout
			this.loadout = loadout2;

			//save the loadout
			loadout.SaveToSettings(playerNumber, fighterPrefab.name);

			//success
			OnItemEquipped(itemPrefab);
		}

		// Only skins that were equipped successfully refresh the team skins across the GUI; other
		// item kinds skip this.
		if (success && itemPrefab != null) {
			//update skins in the GUI if applicable
			AircraftItem item = itemPrefab.GetComponent<AircraftItem>();
			if (item != null && item.slot == AircraftSlot.Skin) {
				TeamSettings.UpdateAllTeamSkinsInGUI();
			}
		}

		// On failure the chooser stays open so another item can be picked.
		if (success) {
			CloseSlotChooser();
		}

		return success;
	}

	/// <summary>
	/// Clears the current slot through the same validation, so removing the last weapon is refused
	/// with the error shake.
	/// </summary>
	void OnGUIAltAction() {
		//clear the slot
		AssignItemToSlot(emptyItem);
	}

	void OnGUICancel() {
		if (selectedSlotChooser != null && selectedSlotChooser.enabled) {
			//close the slot chooser
			controller.GetComponent<AudioSource>().PlayOneShot(openChooserSound);
			CloseSlotChooser();
		}
	}

	private void CloseSlotChooser() {
		//restore focus
		if (selectedSlotChooser != null && selectedSlotChooser.enabled) {
			selectedSlotChooser.SendMessage("OnGUILoseFocus", SendMessageOptions.DontRequireReceiver);
			selectedSlotChooser.gameObject.SetActive(false);
		}
		controller.OnGUIFocus();
	}


	/** fill the chooser with the items that fit the slot **/
	private void PopulateChooser(Chooser chooser, AircraftSlot slotType) {
		//get items of valid types for the slot
		List<GameObject> availablePrefabs = GameSettings.Instance.GetAvailableWeaponPrefabs();
		// Null entries are dropped before the slot test. Every remaining prefab must carry an
		// AircraftItem so its slot type can be read.
		List<GameObject> items = availablePrefabs.Where((GameObject item) => {
			return item != null && Loadout.isValidForSlot(item.GetComponent<AircraftItem>().slot, slotType);
		}).ToList();

		// Placing the empty item first makes the chooser's first choice clear the slot.
		items.Insert(0, emptyItem);	//the 'none' item

		chooser.choicePrefabs = items;
		chooser.SetupVisuals();
	}

	/** update all of the visuals according to the current loadout **/
	public void SetupVisuals() {
		int i = 0;
		// Controls are matched to loadout slots by child order, so the controls node must not have
		// more children than the loadout has slots.
		foreach (Transform slot in transform.Find("controls")) {
			GameObject prefab = null;
			prefab = loadout.slotPrefabs[i];

			// An empty skin slot is drawn with defaultSkin, while the loadout entry itself stays
			// null.
			if (i == 5 && prefab == null) {
				prefab = defaultSkin;
			}

			SetupVisuals(slot, prefab);
			i++;
		}
	}

	public void SetupVisuals(Transform slot, GameObject prefab) {
		Transform itemGraphics = slot.transform.Find("graphics");
		Transform itemMeshObj = slot.transform.Find("graphics/mesh");

		if (prefab != null) {
			AircraftItem item = prefab.GetComponent<AircraftItem>();
			Description decriptor = prefab.GetComponent<Description>();

			string upgradeLevelText = string.Empty;
			Transform gfx = prefab.transform.Find("graphics");

			//get the graphics from the bullet if the weapon has none
			Weapon weapon = prefab.GetComponent<Weapon>();

			// A weapon with no graphics child borrows its bullet prefab's graphics. From here on,
			// prefab refers to the bullet, while item and descriptor still come from the weapon.
			if (weapon != null && gfx == null) {
				prefab = weapon.bulletPrefab;
				gfx = prefab.transform.Find("graphics");
			}

			if (weapon != null) {
				//get upgrade level
				int upgradeLevel = Upgrader.GetUpgradeLevel(weapon.gameObject.name);
				// Levels of 1 or below show no label, and level 3 shows "Mk 3".
				if (upgradeLevel > 1) {
					upgradeLevelText = "Mk " + upgradeLevel;
				}
			}

			//visual
			itemMeshObj.gameObject.SetActive(true);
			Mesh itemMesh = gfx.GetComponent<MeshFilter>().sharedMesh;
			itemMeshObj.GetComponent<MeshFilter>().sharedMesh = itemMesh;
			// A skin is applied to the slot icon, the preview model and the fighter chooser. It is
			// then stored either on the campaign menu or, for player 1 outside a campaign menu, as
			// team 1's skin on the carrier.
			if (item.slot == AircraftSlot.Skin) {
				//update both the carrier and the preview plane
				Material skinMts = PrefabUtils.GetSkinMaterial(prefab);
				Material decalMts = PrefabUtils.GetDecalMaterial(prefab);
				TeamSettings.Instance.SetSkin(itemMeshObj.gameObject, skinMts, decalMts);
				TeamSettings.Instance.SetSkin(fighterGraphics.gameObject, skinMts, decalMts);
				fighterChooser.UpdateCurrentFighterSkin(skinMts, decalMts);

				if (fighterChooser.parentMenu != null) {
					CampaignMenu cm = fighterChooser.parentMenu.GetComponent<CampaignMenu>();
					if (cm != null) {
						//we're using this menu as the campaign shop
						cm.SetCampaignSkin(prefab);
					}
				} else if (playerNumber <= 1) {
					//we're using this menu as the game lobby
					TeamSettings.Instance.SetTeamSkin(1, prefab, Director.Instance.Carrier);
				}
			} else {
				// Non-skin items are tinted with team 1's material.
				TeamSettings.Instance.SetTeamMaterial(itemMeshObj.gameObject, 1);
			}
			itemGraphics.gameObject.SetActive(true);

			var eventArgs = new Hashtable {
				{"shortName", decriptor.shortName},
				{"upgradeLevel", upgradeLevelText}
			};

			slot.SendMessage("OnUpdateGUI", eventArgs);
		} else {
			// With no prefab, the slot's graphics are hidden and its text is not updated.
			itemGraphics.gameObject.SetActive(false);
		}
	}

	void OnItemEquipped(GameObject itemPrefab) {
		RefreshSlotVisuals();
		UpdateChassisInfo();

		//sfx
		if (itemPrefab != null) {

			controller.GetComponent<AudioSource>().PlayOneShot(addComponentSound);
		} else {
			//clear slot sound
			controller.GetComponent<AudioSource>().PlayOneShot(removeComponentSound);
		}
	}
}
