/*
 * Keeps on-screen reticles and off-screen direction arrows in step with what the player's aircraft
 * knows about: radar contacts, incoming missiles, friendlies, wingmen, mission blips and bases.
 * Each category has a map from the tracked world object to its spawned UI transform. On each
 * refresh, new objects get an entry and DestroyBadKeys destroys and removes entries whose object
 * left the list or whose UI was destroyed. Reticles refresh at most every 0.2 s and only while the
 * telemetry reticle canvas is active. Arrows refresh every frame and show only for targets outside
 * the camera view. Until SetPuppet supplies an aircraft, both paths skip their work.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

[System.Serializable]
public class ReticleType {
	public GameObject reticlePrefab;
	public GameObject arrowPrefab;
	/// <summary>
	/// Map from each tracked object to its reticle, filled by RefreshDetectedReticles; arrows is
	/// the matching map for UpdateDetectedArrows.
	/// </summary>
	public Dictionary<GameObject, Transform> reticles = new Dictionary<GameObject, Transform>();
	public Dictionary<GameObject, Transform> arrows = new Dictionary<GameObject, Transform>();

	/// <summary>
	/// Destroys the reticle objects but leaves their entries in the dictionary.
	/// </summary>
	public void Cleanup() {
		foreach (KeyValuePair<GameObject, Transform> entry in reticles) {	
			if (entry.Value != null) {
				Object.Destroy(entry.Value.gameObject);
			}
		}
	}
}

// Renders reticles of various types on-screen, such as detected target reticles or the mission marker, based on the player's telemetry and hud data. 
public class ReticleRenderer : MonoBehaviour {

	private Transform puppet;
	private Fighter fighter;
	private FlightController controller;
	private Telemetry telemetry;
	private PlayerControls player;
	private Destroyable destroyable;
	
	public GUITemplate template;
	
	[Header("Reticle Prefabs")]
	public GameObject targetReticlePrefab;
	public GameObject targetGroundReticlePrefab;
	public GameObject detectedReticlePrefab;
	public GameObject incomingReticlePrefab;
	public GameObject friendlyReticlePrefab;
	public GameObject wingmanReticlePrefab;
	public GameObject missionReticlePrefab;
	public GameObject baseReticlePrefab;
	public GameObject nextReticlePrefab;
	
	[Header("Arrow Prefabs")]
	public GameObject detectedArrowPrefab;
	public GameObject incomingArrowPrefab;
	public GameObject wingmanArrowPrefab;
	public GameObject missionArrowPrefab;
	public GameObject baseArrowPrefab;

	public ReticleType lostMissile;
	public ReticleType missionReticle;

	/// <summary>
	/// Every map below pairs a tracked world object with the UI transform spawned for it.
	/// </summary>
	Dictionary<GameObject, Transform> detectedReticles = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> incomingReticles = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> friendlyReticles = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> wingmanReticles = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> missionReticles = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> baseReticles = new Dictionary<GameObject, Transform>();


	Dictionary<GameObject, Transform> incomingArrows = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> detectedArrows = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> incomingDetected = new Dictionary<GameObject, Transform> ();
	Dictionary<GameObject, Transform> wingmenMap = new Dictionary<GameObject, Transform> ();
	Dictionary<GameObject, Transform> missionArrows = new Dictionary<GameObject, Transform>();
	Dictionary<GameObject, Transform> baseArrows = new Dictionary<GameObject, Transform>();
	
	/// <summary>
	/// Minimum seconds between reticle refreshes.
	/// </summary>
	private float detectionUpdateRate = 0.2f;
	private float lastDetectionUpdate;
	
	[Header("Audio")]
	public AudioClip newDetectedSound;
	private AudioSource audio;
	/// <summary>
	/// True in Awake so no detection sound plays in the first frame. Update clears it at the end of
	/// each frame, and OnDetectedReticleSpawned sets it, giving at most one sound per frame.
	/// </summary>
	private bool notificationPlayedThisFrame;
	
	List<GameObject> wingmen = new List<GameObject> ();
	List<GameObject> friendlyObjs = new List<GameObject>();
	List<GameObject> detectedObjs = new List<GameObject>();
	/// <summary>
	/// Reused scratch list, because removing from a dictionary while enumerating it throws;
	/// removals are collected first and applied afterwards.
	/// </summary>
	List<GameObject> badKeys = new List<GameObject>();
	/// <summary>
	/// Missiles passed to OnLostMissile, shown with lostMissile's reticle prefab at the next
	/// refresh.
	/// </summary>
	List<GameObject> lostMissiles = new List<GameObject> ();

	void Awake() {
		controller = GetComponent<FlightController>();
		telemetry = GetComponent<Telemetry>();
		player = GetComponent<PlayerControls>();
		audio = GetComponent<AudioSource>();
		notificationPlayedThisFrame = true;
		detectedObjs.Capacity = 100;
		badKeys.Capacity = 5;
	}

	/// <summary>
	/// A null puppet disables Update entirely; otherwise components are cached from the puppet and
	/// the wingman list is rebuilt.
	/// </summary>
	public void SetPuppet(Transform newPuppet) {
		puppet = newPuppet;
		if (puppet == null) {
			enabled = false;
		} else {
			enabled = true;
			fighter = puppet.GetComponent<Fighter>();
			destroyable = puppet.GetComponent<Destroyable>();
			UpdateWingmen();
		}
	}
	
	// Cleanup all enemy reticles that have been created by this renderer
	void OnDestroy() {
		CleanupReticles(detectedReticles);
		CleanupReticles(incomingReticles);
		CleanupReticles(friendlyReticles);
	}
	
	// Update is called once per frame
	void Update () {
		UpdateReticles();
		UpdateArrows();
		// Cleared after this frame's spawns, so the next frame may play a detection sound again.
		notificationPlayedThisFrame = false;
	}
	
	// Destroy all the reticles represented in the provided reticle map, used for cleanup.
	private void CleanupReticles(Dictionary<GameObject, Transform> reticleMap) {
		foreach (KeyValuePair<GameObject, Transform> entry in reticleMap) {
			if (entry.Value != null) {
				Object.Destroy(entry.Value.gameObject);
			}
		}
	}

	/// <summary>
	/// Wingmen are the other non-null players on the puppet's team; the puppet itself is skipped.
	/// </summary>
	private void UpdateWingmen() {
		wingmen.Clear ();
		for (int i = 0; i < Director.Instance.players.Length; i++) {
			Fighter p = Director.Instance.players [i];
			if (p != null && p != fighter) {
				Destroyable d = p.GetComponent<Destroyable> ();
				if (d.team == destroyable.team) {
					wingmen.Add (p.gameObject);
				}
			}
		}
	}

	private void UpdateReticles() {
		// Don't update or spawn reticles if the source canvas is disabled. It's worthless work.
		if (telemetry.reticleCanvas == null || !telemetry.reticleCanvas.isActiveAndEnabled) {
			return;
		}
		
		if (fighter != null) {
			// Update detected targeted on a regular basis, not every frame
			if(Time.time - lastDetectionUpdate > detectionUpdateRate) {
				// Both air and ground contacts are fetched, but ground ones get reticles only
				// while the current weapon is a bomb.
				List<Destroyable> recentlyDetected = fighter.GetDetected(GuidanceAspect.Both, fighter.radarRange);
				List<Destroyable> friendlies = fighter.GetFriendlies();
				bool isBomb = fighter.currentWeaponInfo != null ? fighter.currentWeaponInfo.isBomb : false;

				// Controlled copy of detected objects for reticles
				detectedObjs.Clear();
				
				for (int i = 0; i < recentlyDetected.Count; i++) {
					var d = recentlyDetected[i];
					if(d != null) {
						if (isBomb || d.isAirTarget)
							detectedObjs.Add(d.gameObject);
					}
				}
				
				friendlyObjs.Clear ();
				for (int i = 0; i < friendlies.Count; i++) {
					Destroyable d = friendlies[i];
					if (d.isAirTarget)
						friendlyObjs.Add(d.gameObject);
				}

				RefreshDetectedReticles(detectedReticlePrefab, detectedObjs, detectedReticles, OnDetectedReticleSpawned);
				RefreshDetectedReticles(incomingReticlePrefab, fighter.incomingMissiles, incomingReticles, OnIncomingReticleSpawned);
				RefreshDetectedReticles(friendlyReticlePrefab, friendlyObjs, friendlyReticles);
				// Rebuilt on every refresh so that players who join or are destroyed are reflected
				// before wingman reticles are refreshed.
				UpdateWingmen();
				RefreshDetectedReticles(wingmanReticlePrefab, wingmen, wingmanReticles);
				RefreshDetectedReticles(missionReticle.reticlePrefab, player.blipObjects, missionReticle.reticles);
				RefreshDetectedReticles(baseReticlePrefab, player.baseObjects, baseReticles);
				RefreshDetectedReticles(lostMissile.reticlePrefab, lostMissiles, lostMissile.reticles);
				
				lastDetectionUpdate = Time.time;
			} 
		}
	}
	
	/// <summary>
	/// A null prefab skips the category entirely, including removal of stale entries. Existing
	/// reticles are not moved here; their WorldToScreen component follows the target.
	/// </summary>
	void RefreshDetectedReticles(GameObject reticlePrefab, List<GameObject> newDetected, Dictionary<GameObject, Transform> reticleMap, SpawnedAnimator animator = null) {
		if (reticlePrefab == null)
			return;
		// spawn new reticles for the newly detected targets that don't have reticles
		for (int i = 0; i < newDetected.Count; i++) {
			GameObject d = newDetected[i];
			
			if (d != null && !reticleMap.ContainsKey(d)) {
				GameObject reticleObj = SpawnReticle(reticlePrefab, d.transform);
				if (reticleObj != null) {
					reticleMap.Add(d, reticleObj.transform);
				}
				// The callback gets the new reticle for its intro animation.
				if (animator != null) {
					animator(reticleObj.transform);
				}
			}
		} 
		
		// Drops reticles for objects no longer in newDetected.
		DestroyBadKeys(newDetected, reticleMap);
	}
	
	private GameObject SpawnReticle(GameObject prefab, Transform target) {
		if (telemetry.reticleCanvas == null) {
			Debug.LogError("SpawnReticle(): telemetry.reticleCanvas is null, aborting reticle spawn");
			return null;
		}
		
		// instantiate
		GameObject reticleObj = Instantiate(prefab, target.position, Quaternion.identity);
		
		// set proper parent
		reticleObj.transform.SetParent(telemetry.reticleCanvas.transform);
		
		// scale and rotate as expected for canvas rendering
		reticleObj.transform.localScale = Vector3.one;
		// Scale and rotation are reset after reparenting because SetParent keeps the world
		// transform by default, which would distort the UI element on the canvas.
		reticleObj.transform.localRotation = Quaternion.identity;

		// Setup the WorldToScreen script to show it on the screen
		WorldToScreen converter = reticleObj.GetComponent<WorldToScreen>();
		// The prefab is expected to carry a WorldToScreen component, which projects the target
		// through the flight camera onto the canvas.
		converter.activeCanvas = telemetry.reticleCanvas.GetComponent<RectTransform>();
		converter.AttachTo(target, Vector3.zero);
		converter.activeCamera = controller.flightCamera.WorldCamera;
		
		// Set all layers to the reticle canvas layer for proper rendering
		reticleObj.layer = telemetry.reticleCanvas.gameObject.layer;
		// Enumerating a Transform visits only direct children, so deeper descendants keep their
		// own layer.
		foreach(Transform obj in reticleObj.transform) {
			obj.gameObject.layer = telemetry.reticleCanvas.gameObject.layer;
		}
		
		// Link the healthbar to the target
		HealthBar healthBar = reticleObj.GetComponentInChildren<HealthBar>();
		if(healthBar != null) {
			// GetComponent yields null when the target has no Destroyable, leaving the health bar
			// unlinked.
			healthBar.destroyable = target.GetComponent<Destroyable>();
		}
		
		return reticleObj;
	}

	void UpdateArrows() {
		// Keep duplicate list of detected/spotted 
		if(fighter != null) {
			// Runs every frame regardless of the reticle throttle and uses only air contacts; it
			// overwrites the detectedObjs list that UpdateReticles also fills.
			List<Destroyable> detected = fighter.GetDetected(GuidanceAspect.Air, fighter.radarRange);
			detectedObjs.Clear();
			
			for (int i = 0; i < detected.Count; i++) {
				Destroyable d = detected[i];
				detectedObjs.Add(d.gameObject);
			}
			
			UpdateDetectedArrows(detectedArrowPrefab, detectedObjs, detectedArrows, false, OnDetectedArrowSpawned);
			// Only wingman arrows stretch with the angle to the target.
			UpdateDetectedArrows(wingmanArrowPrefab, wingmen, wingmenMap, true);
			UpdateDetectedArrows(incomingArrowPrefab, fighter.incomingMissiles, incomingArrows, false, OnDetectedArrowSpawned);

			UpdateDetectedArrows(baseArrowPrefab, player.baseObjects, baseArrows);
			UpdateDetectedArrows(missionReticle.arrowPrefab, player.blipObjects, missionReticle.arrows);

			// Kind of a weird edge-case to have to go through this here, but initial design was having target arrows detected
			// by typical means. Seems silly now, since a chosen target is... well chosen. Undetected by most standards probably,
			// but still known and hard-to-miss. The empty target arrow prefab should sit in place or in the same place as the detected
			// arrow, so they're not doubled up on the screen.
			if (fighter.HasTarget) {
				GameObject target = fighter.guidedTarget.gameObject;
				// Must run after UpdateDetectedArrows, which may have just re-enabled this arrow;
				// the guided target's detected arrow stays hidden each frame.
				if (detectedArrows.ContainsKey(target)) {
					detectedArrows[target].gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// The arrow is created at the parent's position and rotation and then parented, so it starts
	/// with no local offset.
	/// </summary>
	private Transform SpawnArrow(GameObject arrowPrefab, Transform newParent) {
		GameObject arrow = Instantiate(arrowPrefab, newParent.position, newParent.rotation);
		arrow.transform.parent = newParent;
		return arrow.transform;
	}

	private delegate void SpawnedAnimator(Transform arrow);

	private void UpdateDetectedArrows(GameObject arrowPrefab, List<GameObject> newDetected, Dictionary<GameObject,Transform> reticleMap, bool scaleArrow = false, SpawnedAnimator animator = null) {
		// Spawn new reticles
		for (int i = 0; i < newDetected.Count; i++) {
			GameObject d = newDetected[i];
			
			if (d != null && !reticleMap.ContainsKey(d)) {
				Transform arrow = SpawnArrow(arrowPrefab, template.transform);
				if (arrow != null) {
					reticleMap.Add (d, arrow);
				}
				if (animator != null) {
					animator(arrow);
				}
			}
		}

		DestroyBadKeys(newDetected, reticleMap);

		// Update all that are known
		foreach (var item in reticleMap) {
			if (item.Key != null && item.Key.transform != null && item.Value != null)
				UpdateDirectionalArrow(item.Value, item.Key.transform, scaleArrow);
		}
	}

	private void DestroyBadKeys(List<GameObject> newDetected, Dictionary<GameObject,Transform> reticleMap) {
		badKeys.Clear();
		
		foreach (KeyValuePair<GameObject, Transform> pair in reticleMap) {
			// Entries are stale when their object is no longer in the list or their UI object was
			// destroyed, which Unity reports as null.
			if (pair.Value == null || !newDetected.Contains(pair.Key)) {
				badKeys.Add(pair.Key);
			}
			if (pair.Key == null && pair.Value != null) {
				Object.Destroy(pair.Value.gameObject);
				badKeys.Add(pair.Key);
			}
		}
		// Removals are applied after enumeration, destroying any UI that still exists.
		for (int i = 0; i < badKeys.Count; i++) {
			GameObject key = badKeys[i];
			Transform t = null;
			if (reticleMap.TryGetValue(key, out t)) {
				if (t != null)
					Object.Destroy (t.gameObject);
			}
			reticleMap.Remove(key);
		}
	}

	// Update a detected enemy arrow on-screen
	private void UpdateDirectionalArrow (Transform targetDirection, Transform target, bool scaleArrow = false) {
		// Set visibility of target direction based on whether or not the target is in view
		Camera views = controller.flightCamera.WorldCamera;
		// The arrow shows only when the target is outside the viewport, and it turns around z to
		// the camera-relative angle toward the target.
		if (target != null && !Utils.PointInViewport(views, target.position)) {
			targetDirection.gameObject.SetActive(true);
			Vector3 localTargetAngles = Utils.GetLocalAnglesTowards (views.transform, target.position);
			targetDirection.localRotation = Quaternion.Euler(0f, 0f, localTargetAngles.z);
			if (scaleArrow) {
				// InverseLerp clamps to 0..1: an angle of 30 or less gives 0, 105 gives 0.5, and
				// 180 gives 1. The result stretches the arrow's first child along y.
				float ext = Mathf.InverseLerp(30, 180, localTargetAngles.x);
				targetDirection.GetChild (0).localScale = new Vector3(1, ext, 1);
			}
		} else {
			targetDirection.gameObject.SetActive(false);
		}
	}

	private void OnLostMissile(GuidedMissile missile) {
		lostMissiles.Add (missile.gameObject);
	}

	/// <summary>
	/// New contact reticles start at three times their size and shrink to normal over 1 s;
	/// DOTween's From tweens from the given value to the current one.
	/// </summary>
	void OnDetectedReticleSpawned(Transform reticle) {
		if (!notificationPlayedThisFrame) {
			audio.PlayOneShot(newDetectedSound);
			notificationPlayedThisFrame = true;
		}
		reticle.DOScale(Vector3.one * 3f, 1f).From();
	}

	void OnDetectedArrowSpawned(Transform arrow) {
		// The arrow's first child starts at scale (1, 4, 1) and settles to its normal scale over 1
		// s.
		arrow.GetChild (0).DOScale(Vector3.one + (Vector3.up * 3), 1f).From();
	}

	void OnIncomingReticleSpawned(Transform reticle) {
		reticle.DOScale(Vector3.one * 3f, 1f).From();
	}
}
