/*
 * Turns one player's button input into weapon actions for the fighter it is attached to through
 * SetPuppet. Each frame, unless the game is paused, interacting or landing, Update fires the
 * active group by broadcasting Fire to its root. It also fires the gun and special mount on their
 * own buttons. Switching works by number keys, by a quick tap that cycles, or by a hold that opens
 * the weapon wheel. SwitchToWeapon keeps activeWeaponGroup and the fighter's currentWeaponInfo in
 * step, and SetPuppet runs in Awake, before Start caches the FlightController and Rewired player
 * that Update reads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WeaponsController : MonoBehaviour
{
	public Transform puppet;
	public Transform[] weaponGroups;

	public AudioClip targetSound;
	public AudioClip weaponSelectSound;

	public HUDWeaponWheel weaponWheel;
	public Transform gunsight;

	private FlightController flightcontroller;
	private InteractController interactController;
	private Fighter fighter;
	private LockOn lockon;
	private List<Destroyable> previousTargets = new List<Destroyable>();
	private int currentWeaponGroupIndex;
	private Transform targetReticle;
	private Transform invalidReticle;
	private int activeWeaponGroup;
	private Transform specialMount;
	private Vector2 stick = Vector2.zero;
	private float lastDetectionUpdate;
	private float lastSwitchWeaponsPressed;
	/// <summary>
	/// Tap-versus-hold threshold for ChangeWeapon, in seconds.
	/// </summary>
	private const float quickSwitchWindow = 0.2f;
	private WeaponDescription gunDesc;
  private Rewired.Player player;

	private Dictionary<GameObject, Transform> detectedReticles = new Dictionary<GameObject, Transform>();
	private Dictionary<GameObject, Transform> incomingReticles = new Dictionary<GameObject, Transform>();

	private float detectionUpdateRate = 0.2f;
	private float damagePerSecondOfShake = 50.0f;
	// Some members have their values changed temporarily,
	// so I can't use const here.
	public static float deadZone = 0.2f;
	public static bool circularizeInput = true;

	public bool mouseControls {
	    get { return flightcontroller.mouseControls; }
	}

	public int ActiveWeaponGroup
	{
		get { return activeWeaponGroup; }
	}

	public event System.Action<WeaponsController> OnPuppetSet;

	void Awake()
	{
		SetPuppet(puppet);
	}

	void Start()
	{
		flightcontroller = GetComponent<FlightController>();
		interactController = GetComponent<InteractController>();
		player = Rewired.ReInput.players.GetPlayer(flightcontroller.playerNumber-1);
		activeWeaponGroup = 0;
		if (!IsWeaponGroupValid(activeWeaponGroup))
		{
			SwitchToWeapon(-1);
		}
	}

	void OnDestroy()
	{
		OnSwitchWeaponEnd();
	}

	/// <summary>
	/// Caches the first gun description, searching only while gunDesc is null, which SetPuppet
	/// resets for each new fighter.
	/// </summary>
	private void TryFindGun()
	{
		if (gunDesc == null && fighter.weaponInfos != null)
		{
			for (int i = 0; i < fighter.weaponInfos.Length; ++i)
			{
				WeaponDescription desc = fighter.weaponInfos[i];
				if (desc != null && desc.isGun)
				{
					gunDesc = desc;
					break;
				}
			}
		}
	}

	void Update()
	{
		// A destroyed puppet compares equal to null; SetPuppet(null) then disables this component,
		// so later frames skip Update.
		if (puppet == null)
		{
			SetPuppet(null);
			return;
		}

		if (Time.timeScale == 0)
		{
			return;
		}

		if ((interactController != null && interactController.currentInteraction != null) || fighter.isLanding)
		{
			return;
		}

		TryFindGun();

		bool doomyControls = flightcontroller != null && flightcontroller.doomyControls;
		bool doomyShoot = flightcontroller != null && flightcontroller.doomyControls && flightcontroller.input.GetButton("Throttle");

		if (player.GetButton("Fire") || doomyShoot)
		{
			if (!IsWeaponGroupValid(activeWeaponGroup))
			{
				SwitchToWeapon(-1);
			}

			WeaponDescription weapon = fighter.weaponInfos[activeWeaponGroup];
			bool canFire = true;

			// With the require-lock-on option, guided weapons hold fire until LockOn reports a
			// lock.
			if (GameSettings.options.requireLockOn && weapon.guidanceMethod != GuidanceMethod.None && !lockon.isLockedOn)
			{
				canFire = false;
			}

			if(canFire)
			{
				if (weapon != null)
				{
					weapon.weaponGroupRoot.BroadcastMessage("Fire");
				}
			}
		}
		else if (player.GetButtonDown("ChangeWeapon"))
		{
			// These branches follow the fire branch in one else-if chain, so switching is ignored
			// while Fire is held. Pressing at 1.00 s and releasing by 1.20 s cycles to the next
			// weapon. Still holding after 1.20 s opens the wheel, and the later release commits
			// its slot.
			lastSwitchWeaponsPressed = Time.time;
		}
		else if (player.GetButton("ChangeWeapon") && !GameSettings.options.sixAxis)
		{
			if(Time.time - lastSwitchWeaponsPressed >= quickSwitchWindow)
			{
				OnSwitchWeapon();
			}
		}
		else if (player.GetButtonUp("ChangeWeapon"))
		{
			if(Time.time - lastSwitchWeaponsPressed <= quickSwitchWindow)
			{
				SwitchToWeapon(-1);

				if (weaponWheel != null)
				{
					weaponWheel.gameObject.SetActive(false);
				}
			}
			else
			{
				OnSwitchWeaponEnd();
			}
		}

		if (gunDesc != null && player.GetButton("Gun"))
		{
			gunDesc.weaponGroupRoot.BroadcastMessage("Fire");
			// The gunsight is visible only while the gun button is held.
			gunsight.gameObject.SetActive(true);
		}
		else
		{
			gunsight.gameObject.SetActive(false);
		}

		if (player.GetButtonDown("Weapon1"))
		{
			SwitchToWeapon(0);
		}
		else if (player.GetButtonDown("Weapon2"))
		{
			SwitchToWeapon(1);
		}
		else if (player.GetButtonDown("Weapon3"))
		{
			SwitchToWeapon(2);
		}
		else if (player.GetButtonDown("Weapon4"))
		{
			SwitchToWeapon(3);
		}

		if (player.GetButton("Special") && !doomyControls)
		{
			// DontRequireReceiver avoids an error when nothing under the mount handles Fire.
			specialMount.BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnFiredBullet(Bullet bullet)
	{
		// Every fired bullet resets the camera recoil to full.
		flightcontroller.flightCamera.recoil = 1f;
	}

	void OnKill()
	{
		enabled = false;
		Destroy(gameObject);
	}

	void OnSwitchWeapon()
	{
		if(fighter == null)
		{
			return;
		}

		weaponWheel.gameObject.SetActive(true);
	}

	void OnSwitchWeaponEnd()
	{
		if(fighter == null)
		{
			return;
		}

		// activeSlot is read as one-based, so slot 1 selects group 0.
		SwitchToWeapon(weaponWheel.activeSlot - 1);

		if(weaponWheel != null)
		{
			weaponWheel.gameObject.SetActive(false);
		}
	}

	private bool IsWeaponGroupValid(int groupId)
	{
		if(fighter == null)
		{
			return false;
		}

		if (fighter.weaponInfos == null)
		{
			return false;
		}

		// Null entries count as empty slots and are never selected.
		if (groupId >= fighter.weaponInfos.Length || groupId < 0 || fighter.weaponInfos[groupId] == null)
		{
			return false;
		}

		return true;
	}

	private void SwitchToWeapon(int groupId)
	{
		// Asking for the group that is already active does nothing, not even the select sound.
		if (fighter.weaponInfos != null && fighter.weaponInfos.Length > 0 && groupId != activeWeaponGroup)
		{
			// -1 means the next valid group, wrapping to 0: with four entries, active 1 and entry
			// 2 null, it lands on 3. The loop runs at most Length + 1 steps, so an all-null list
			// falls through to the check below and returns.
			if (groupId == -1)
			{
				groupId = activeWeaponGroup + 1;
				for (int i = 0; !IsWeaponGroupValid(groupId) && i <= fighter.weaponInfos.Length; ++i)
				{
					groupId++;
					if (groupId >= fighter.weaponInfos.Length)
					{
						groupId = 0;
					}
				}
			}

			if (!IsWeaponGroupValid(groupId))
			{
				return;
			}

			activeWeaponGroup = groupId;

			if (!IsWeaponGroupValid(activeWeaponGroup))
			{
				activeWeaponGroup = 0;
			}

			// The new weapon's guidance aspect is passed to the flight controller only while the
			// fighter has a target.
			var prevAspect = fighter.currentWeaponInfo.guidanceAspect;

			fighter.currentWeaponInfo = fighter.weaponInfos[activeWeaponGroup];

			var newAspect = fighter.currentWeaponInfo.guidanceAspect;

			fighter.SendMessage("OnSwitchedWeapon", fighter.currentWeaponInfo);

			if (fighter.HasTarget)
			{
				flightcontroller.UpdateTargetAspect(newAspect);
			}
			
			GetComponent<AudioSource>().PlayOneShot(weaponSelectSound);
		}
	}

	/// <summary>
	/// Reparents this object under the new puppet at its origin and caches its Fighter, LockOn and
	/// the four group transforms by child name. It then hands the puppet to Telemetry and raises
	/// OnPuppetSet. A null puppet only disables the component and clears the gun cache.
	/// </summary>
	public void SetPuppet(Transform newPuppet)
	{
		puppet = newPuppet;
		if (puppet == null)
		{
			enabled = false;
			gunDesc = null;
		}
		else
		{
			enabled = true;
			transform.parent = puppet;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
			fighter = puppet.GetComponent<Fighter>();
			lockon = fighter.GetComponent<LockOn>();
			
			Destroyable destroyable = puppet.GetComponent<Destroyable>();
			
			weaponGroups = new Transform[4];
			weaponGroups[0] = puppet.Find("primary");
			weaponGroups[1] = puppet.Find("secondary");
			weaponGroups[2] = puppet.Find("weapongroup_3");
			weaponGroups[3] = puppet.Find("weapongroup_4");
			activeWeaponGroup = 0;
			specialMount = puppet.transform.Find("special");

			GetComponent<Telemetry>().SetPuppet(newPuppet);

			if (OnPuppetSet != null)
			{
				OnPuppetSet(this);
			}

			// Cleared so that TryFindGun searches the new fighter's weapon list.
			gunDesc = null;
		}
	}
}
