/*
 * Shows up to four weapon groups of a weapons controller as icons and highlights one of them. The
 * icons are built from each group when the controller's puppet is set, and once more on the first
 * Update. With input enabled, the highlight follows the stick or mouse direction; otherwise it
 * mirrors the controller's active weapon group. A slot is highlighted only when its group holds a
 * weapon.
 */
using UnityEngine;

using System.Collections;




public class HUDWeaponWheel : MonoBehaviour

{

	public bool enableInput;

	public int activeSlot; // 0: not activated, 1-4: slotNum

	public WeaponsController controls;

	public Fighter fighter;

	public Transform selectedGUI;

	public AudioClip selectSound;

	public GUITemplate[] slots;



	private Rewired.Player input;

	private bool initialized;



	void Awake() {

		if (enableInput) {

			//If we are accepting input, only enable the wheel when the user is using it

			gameObject.SetActive(false);

		}



		if (controls != null) {

			controls.OnPuppetSet += SetPuppet;

		} else {

			Debug.LogError("HUDWeaponWheel expects 'controls' to be set on awake, but it isn't!");

		}

	}





	// Update is called once per frame

	void Update () {

		if (controls == null) {

			return;

		}



		if (!initialized) {

			SetPuppet(controls);

			initialized = true;//this has to happen in Update

		}



		if (input == null) {

			// The Rewired player is fetched lazily from the FlightController on the same object as
			// controls.
			FlightController fc = controls.GetComponent<FlightController>();

			input = fc.input;

		}



		int newActive = activeSlot;



		if (enableInput) {

			if (controls.mouseControls) {

				Vector2 axis2D = FlightController.GetMouseStickRaw();



				// Mouse stick uses a 0.5 threshold in each direction; a centred stick keeps the
				// current slot.
				if (axis2D.y > 0.5f && axis2D.y > axis2D.x) {

					// Example: a mouse stick of (0.3, 0.8) picks slot 1. A stick of (0.6, 0.6)
					// matches no branch, because neither axis strictly exceeds the other, so the
					// current slot is kept.
					newActive = 1;

				} else if (axis2D.x > 0.5f && axis2D.x > axis2D.y) {

					newActive = 2;

				} else if (axis2D.y < -0.5f && axis2D.y < axis2D.x) {

					newActive = 3;

				} else if (axis2D.x < -0.5f && axis2D.x < axis2D.y) {

					newActive = 4;

				}

			} else {

				Vector2 axis2D = input.GetAxis2D("Roll","Pitch");



				// Any nonzero stick direction counts, and the axis with the larger magnitude wins.
				// For example, (0.2, -0.5) picks slot 3, and releasing the stick keeps the last
				// slot.
				if (axis2D.y > 0f && axis2D.y > Mathf.Abs(axis2D.x)) {

					newActive = 1;

				} else if (axis2D.x > 0f && axis2D.x > Mathf.Abs(axis2D.y)) {

					newActive = 2;

				} else if (axis2D.y < 0f && axis2D.y < -Mathf.Abs(axis2D.x)) {

					newActive = 3;

				} else if (axis2D.x < 0f && axis2D.x < -Mathf.Abs(axis2D.y)) {

					newActive = 4;

				}

			}

		} else {

			// Weapon groups are zero-based and slots one-based, so group 0 lights slot 1. A group
			// of -1 gives 0, which hides the highlight.
			newActive = (controls.ActiveWeaponGroup + 1);

		}



		if (newActive == 0) {

			//disable the wheel

			selectedGUI.gameObject.SetActive(false);

		} else if (newActive != activeSlot) {

			/**Change the slot! */

			if (isSlotOccupied(newActive)) {

				// An empty target slot is ignored, so the highlight stays on the previous slot.
				activeSlot = newActive;



				selectedGUI.gameObject.SetActive(true);

				selectedGUI.position = slots[activeSlot - 1].transform.position;



				controls.GetComponent<AudioSource>().PlayOneShot(selectSound);

			}

		}

	}



	private bool isSlotOccupied(int slotNum) {

		try {

			// A slot counts as occupied when the group's first child has children. A missing group
			// or child throws, and that reads as empty.
			return controls.weaponGroups[slotNum - 1].GetChild(0).childCount > 0;

		} catch {

			return false;

		}

	}



	void DiscoverWeapon(Transform weaponGroupRoot, int slotNum) {

		GUITemplate template = slots[slotNum - 1];



		// A group that yields no valid weapon description hides its slot.
		WeaponDescription desc = new WeaponDescription(weaponGroupRoot);

		if (!desc.isValid) {

			ClearSlot(slotNum);

			return;

		}



		template.gameObject.SetActive(true);



		Transform graphics = template.transform.Find("graphics/mesh");

		Destroyable dest = controls.puppet.GetComponent<Destroyable>();



		MeshFilter meshFilter = graphics.GetComponent<MeshFilter>();



		// The weapon's own mesh is preferred; without one the bullet's mesh is shown. Either is
		// tinted with the puppet's team.
		if (desc.weaponMesh != null) {

			meshFilter.sharedMesh = desc.weaponMesh;

		} else {

			meshFilter.sharedMesh = desc.bulletMesh;

		}

		TeamSettings.Instance.SetTeamMaterial(graphics.gameObject, dest.team);



		string upgradeLevel = string.Empty;

		if (desc.upgradeLevel > 1) {

			upgradeLevel = "Mk " + desc.upgradeLevel;

		}



		var eventArgs = new Hashtable {

			{"shortName", desc.shortName},

			{"weapon_upgrade", upgradeLevel}

		};



		template.OnUpdateGUI(eventArgs);

	}

	public void SetPuppet(WeaponsController newControls) {

		controls = newControls;

		// Slots 1-4 map to groups 0-3. Slots beyond the controller's group count are hidden, and
		// groups past the fourth are not shown.
		for (int n = 1; n <= 4; n++) {

			if (n <= controls.weaponGroups.Length) {

				Transform weaponGroup = controls.weaponGroups[n - 1];

				DiscoverWeapon(weaponGroup, n);

			} else {

				ClearSlot(n);

			}

		}

	}

	void ClearSlot(int slotNum) {

		//slots are named 1-4

		slots[slotNum - 1].gameObject.SetActive(false);

	}

}
