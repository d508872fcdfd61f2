/*
 * Holds hit points, team and death handling for anything that can be shot. Damage arrives as an
 * "OnDamage" message carrying a DamageEvent: critical hits are scaled, hit points change, impact
 * effects spawn, OnDamagedEvent listeners run, and reaching zero calls Kill. Kill disables the
 * component, broadcasts "OnKill" through the object and its children, reports the last damage to
 * the Director unless it is a subsection, raises OnDestroyableKilled, and animates or removes the
 * corpse before destroying itself. Pieces listed in subsections take the hits instead: the whole
 * ignores non-critical damage and dies once every piece has been killed.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class Destroyable : MonoBehaviour {
	public int team;
	public int hitPoints = 100;
	/// <summary>
	/// Filled from hitPoints in both Awake and Start; OnDamage keeps it within 0 to hitPoints once
	/// its handlers have run.
	/// </summary>
	public int currentHitPoints {get; private set;}
	public bool destroyOnKill = true;
	public GameObject boom;
	public bool shatterOnKill;
	public bool popUpOnKill;
	public bool extraBooms;
	public bool dontUseTeamMaterial;
	public bool dontHurtCollidingVehicles;
	public bool hidden;

	[Tooltip("Override transform.forward for the purposes of guiding missiles towards this destroyable")]
	public Vector3 overrideForward = Vector3.zero;
	public GuidanceAspect overrideAspect;
	[HideInInspector]
	public bool isAirTarget;
	[HideInInspector]
	public bool isGroundVehicle;
	[HideInInspector]
	public EnemyDescription enemyDescription;

	/// <summary>
	/// Awake points each listed piece back at this object, and pieces are removed from the list as
	/// they die.
	/// </summary>
	public List<Destroyable> subsections = new List<Destroyable>();
	
	Fighter targeter;

	GameObject impactEffectPrefab;

	GameObject criticalEffectPrefab;
	
	Color corpseColor = new Color(0.2f, 0.1f, 0.1f);

	public DamageEvent lastDamage {get;private set;}

	/// <summary>
	/// overrideForward is read as a local direction and turned into world space; a zero vector
	/// falls back to transform.forward.
	/// </summary>
	public Vector3 Forward {
		get {
			if(overrideForward != Vector3.zero){
				return transform.TransformDirection(overrideForward);
			}else{
				return transform.forward;
			}
		}
	}

	public event System.Action<DamageEvent> OnDamagedEvent;
	public event System.Action<Destroyable> OnDestroyableKilled;

	Destroyable subsectionParent;

	public bool IsSubSection {
		get {
			return subsectionParent != null;
		}
	}

	public bool HasSubsections {
		get {
			return subsections != null && subsections.Count > 0;
		}
	}

	void Awake(){
		currentHitPoints = hitPoints;
		//hack
		foreach(var s in subsections){
			s.SetParent(this);
		}
	}

	// Use this for initialization
	void Start () {
		// Applying the team here also picks the impact and critical effect prefabs used by
		// OnDamage.
		currentHitPoints = hitPoints;
		SetTeam(team);

		if(boom != null){
			boom.CreatePool();
		}

		//hack
		isAirTarget = IsAirTarget(gameObject) || overrideAspect == GuidanceAspect.Air || overrideAspect == GuidanceAspect.Both;
		isGroundVehicle = IsGroundVehicle(gameObject) || overrideAspect == GuidanceAspect.Ground || overrideAspect == GuidanceAspect.Both;

		Director.RegisterAtStart(this);
	}

	void OnDestroy(){
		if(Director.Instance != null){
			Director.Instance.Unregister(this);
		}
	}

	public void SetParent(Destroyable parent){
		subsectionParent = parent;
	}

	//handle a bullet or other damage-inducing thing hitting the vehicle
	void OnDamage(DamageEvent d){
		// Kill disables the component, so hits arriving after death are dropped.
		if(!enabled){
			return;
		}

		if(d == null){
			Debug.LogError("Destroyable.OnDamage(): damage event is null, ignoring...");
			return;
		}

		// A whole made of subsections is hurt directly only by critical hits; otherwise it dies
		// through OnSubSectionDestroyed.
		if(HasSubsections && !d.isCritical){
			//if this thing has subsections, ignore non-critical damage events 
			return;
		}

		if(d.isCritical){
			// Scales the event itself before it is stored or passed on; for example 15 damage with
			// a multiplier of 1.5 becomes ceil(22.5) = 23.
			d.damage = Mathf.CeilToInt(d.damage * GameSettings.criticalHitMultiplier);
			Director.Instance.SendMessage("OnCriticalHit", d);
		}

		// The same event object is kept and tagged with this victim, so Kill can hand it to the
		// Director.
		lastDamage = d;
		lastDamage.victim = gameObject;
		lastDamage.victimDestroyable = this;
		// Negative damage heals; the clamp below caps the result at hitPoints.
		currentHitPoints -= d.damage;

		// Effects spawn only for real hits, at the bullet's position unless the event carries an
		// impact point, so a positive hit with an impact prefab set needs a bullet.
		if(d.damage > 0 && impactEffectPrefab != null){
			var pos = d.bullet.transform.position;
			var rot = d.bullet.transform.rotation;
			if(d.impactPoint != null){
				pos = d.impactPoint.Value;
			}
			var newBoom = impactEffectPrefab.Spawn(pos, rot);
			newBoom.gameObject.SetActive(true);

			if(d.isCritical && criticalEffectPrefab != null){
				criticalEffectPrefab.Spawn(pos, rot);
			}
		}

		// Listeners run before the clamp and the kill, so they can see hit points below zero or
		// above hitPoints.
		if(OnDamagedEvent != null){
			OnDamagedEvent(d);
		}

		//kill, sorta
		if(currentHitPoints <= 0){
			currentHitPoints = 0;
			Kill();
		}else if(currentHitPoints > hitPoints){
			currentHitPoints = hitPoints;
		}
	}

	//DIE!
	void OnKill(){
		if(!enabled){
			return;
		}

		currentHitPoints = 0;
		shatterOnKill = false;
		Kill();
	}

	//kill
	void Kill(){
		if(!enabled){
			return;
		}
		// Disabling first matters: the broadcast below also reaches this component's OnKill, which
		// then returns instead of running Kill again.
		enabled = false;

		gameObject.BroadcastMessage("OnKill", SendMessageOptions.DontRequireReceiver);

		// Only the whole reports a kill; a subsection's last hit is passed on to its parent
		// instead.
		if(!IsSubSection){
			if(Director.Instance!=null && lastDamage != null){
				Director.Instance.SendMessage("OnDestroyed", lastDamage);
			}else{
				Debug.LogError("Destroyable has been destroyed, but no Director or lastDamage has been found, kill won't be recorded");
			}
		}

		if(OnDestroyableKilled != null){
			OnDestroyableKilled(this);
		}
		
		//spawn a boom
		if(boom != null){
			boom.Spawn(transform.position, transform.rotation);
		}

		// Unity destroys the object at the end of the frame, so the corpse handling below still
		// runs.
		if(destroyOnKill){
			Destroy(gameObject);
		}
		
		//remove AI scripts, if the boat has any
		var tower = gameObject.GetComponentInChildren<AITower>();
		if(tower == null){
			tower = gameObject.GetComponent<AITower>();
		}
		if(tower != null){
			Destroy(tower);
		}
		
		var ground = gameObject.GetComponentInChildren<AIGround>();
		if(ground != null){
			Destroy(ground);
		}
		
		//detect if the thing we're attaching has graphics to destroy; if not we'll just use its regular parent
		var graphics = gameObject.transform.parent;
		if(graphics == null){
			graphics = gameObject.transform;
		}

		//if this is a tower, there's no graphics, this is kinda gross
		if(isAirTarget || graphics.name == "Scenery"){
			graphics = gameObject.transform;
		}

		// Shattering fades the graphics to corpseColor over one second and, unless popping up,
		// eases them down to corpseLookY over three seconds; a renderer with a vertical extent of
		// 2 sinks to world y −2 when a graphics root exists, or −1 otherwise.
		if(shatterOnKill){
			var corpseLookY = -10f;
			var truegraphics = PrefabUtils.GetGraphicsRoot(gameObject);
			if(truegraphics != null){
				foreach(Transform child in truegraphics){
					iTween.ColorTo(child.gameObject, corpseColor, 1.0f);
				}

				if(graphics.GetComponent<Renderer>() != null){
					iTween.ColorTo(graphics.gameObject, corpseColor, 1.0f);
					corpseLookY = -graphics.GetComponent<Renderer>().bounds.extents.y;
				}
			}else{
				iTween.ColorTo(gameObject, corpseColor, 1.0f);

				graphics = transform;
				if(GetComponent<Renderer>() != null){
					corpseLookY = -GetComponent<Renderer>().bounds.extents.y/2f;
				}
			}

			if(!popUpOnKill){
				graphics.DOMoveY(corpseLookY, 3.0f).SetEase(Ease.OutQuad);
			}
		}

		if(popUpOnKill){
			PopUp(transform);
		}
		
		if(extraBooms){
			DestroyableAnimator.SpawnExtraBooms(graphics, boom);
		}

		if(IsSubSection){
			subsectionParent.OnSubSectionDestroyed(this);
		}
		
		// Removes only this component; the object stays unless destroyOnKill queued it.
		Destroy(this);
	}

	/// <summary>
	/// Raises hit points up to hitPoints; it never kills or fires OnDamagedEvent.
	/// </summary>
	public void Heal(int amount){
		currentHitPoints += amount;
		if(currentHitPoints > hitPoints){
			currentHitPoints = hitPoints;
		}
	}

	public void HealFull(){
		currentHitPoints = hitPoints;
	}

	void OnTargetted(Fighter newTargeter){
		targeter = newTargeter;
	}

	void OnShatterKill(){
		Destroy(gameObject);
	}

	public void SetTeam(int newTeam){
		this.team = newTeam;

		if(!dontUseTeamMaterial){//hack
			TeamSettings.Instance.SetTeamMaterial(transform.gameObject, team);
			impactEffectPrefab = TeamSettings.Instance.impactEffectPrefabs[team];
			criticalEffectPrefab = TeamSettings.Instance.criticalEffectPrefab;
		}
	}

	public static bool IsAirTarget(GameObject target){
		return target.GetComponent<Airfoil>() != null;
	}

	public static bool IsGroundVehicle(GameObject target){
		return target.GetComponent<GroundVehicle>() != null;
	}

	/// <summary>
	/// Builds a hit from the rammer's side: twice the rammer's own hitPoints when it moves faster
	/// than the other body, else zero. A body without a Rigidbody counts as speed −1, so any rammer
	/// wins; e.g. 100 hit points at 50 against 30 gives 200, and equal speeds give 0.
	/// </summary>
	public static DamageEvent GetRammingDamage(Transform rammer, Transform other){
		var aero = rammer.GetComponent<Rigidbody>();
		var otherBody = other.GetComponent<Rigidbody>();
		var destroyable = rammer.GetComponent<Destroyable>();

		var s1 = aero.velocity.magnitude;
		var s2 = -1f;
		var m2 = -1f;
		if(otherBody != null){
			s2 = otherBody.velocity.magnitude;
			m2 = otherBody.mass;
		}
		var damage = new DamageEvent();
		damage.damage = 0;
		damage.owner = rammer.gameObject;
		damage.bullet = rammer.gameObject;
		damage.team = destroyable.team;

		if(s1 > s2){
			damage.damage = destroyable.hitPoints * 2;
		}

		return damage;
	}

	/// <summary>
	/// Detaches the object and launches it as a physics body with an upward force of 3000 and a
	/// random torque of up to 100 on each axis.
	/// </summary>
	void PopUp(Transform corpse){
		corpse.SetParent(null);
		var rb = corpse.GetComponent<Rigidbody>();
		if(rb == null){
			rb = corpse.gameObject.AddComponent<Rigidbody>();
		}else{
			rb.isKinematic = false;
			rb.useGravity = true;
		}
		
		var randomDisplacement = new Vector3();
		randomDisplacement.x = UnityEngine.Random.value - 0.5f;
		randomDisplacement.y = UnityEngine.Random.value - 0.5f;
		randomDisplacement.z = UnityEngine.Random.value - 0.5f;
		rb.AddForce(0, 3000, 0);
		rb.AddTorque(randomDisplacement * 200f);
	}

	/// <summary>
	/// When the last piece dies, the whole takes that piece's final hit as its own, so the Director
	/// credits it, and then dies if it still has hit points.
	/// </summary>
	public void OnSubSectionDestroyed(Destroyable subsection){
		var i = subsections.IndexOf(subsection);
		if(i >= 0){
			subsections.RemoveAt(i);
		}

		if(subsections.Count == 0){
			if(subsection.lastDamage != null){
				lastDamage = subsection.lastDamage;
				lastDamage.victim = gameObject;
				lastDamage.victimDestroyable = this;
			}
			OnAllSubsectionsDestroyed();
		}
	}

	void OnAllSubsectionsDestroyed(){
		if(currentHitPoints > 0){
			OnKill();
		}
	}
}
