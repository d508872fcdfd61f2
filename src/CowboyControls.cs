/*
 * Turns one player's input into flight, weapon and healing actions for a puppet craft held by the
 * FlightController on this object. Awake caches the puppet's Fighter, Airfoil and Destroyable and
 * subscribes to its damage event. Update then reads the controller's input each frame for thrust,
 * tap-fire, primary fire and a hold-to-charge secondary shot. A shared timestamp, refreshed by
 * stick motion and by damage, gates the regeneration that FixedUpdate applies through the
 * Destroyable's damage message. Kill counts are shown on a text mesh under the puppet.
 */
using UnityEngine;

public class CowboyControls : MonoBehaviour {
	private Transform puppet;
	private Destroyable puppetDestroyable;
	private FlightController controller;
	private Fighter fighter;
	private Airfoil airfoil;
	private Transform specialMount;
	private TextMesh killCountText;

	public float throttleDownTurnThreshhold = 0.8f;
	public float throttleDownSpeed = 0.5f;
	public float secondaryChargeTime = 1;
	public float secondaryFireWindow = 0.5f;
	public AudioClip secondaryChargeUp;
	public AudioClip secondaryChargeFizzle;
	public AudioClip secondaryChargeReadySound;
	public GameObject secondaryChargeEffectPrefab;
	public GameObject secondaryChargeReadyPrefab;
	Transform secondaryChargeEffect;
	bool secondaryChargeReady;
	/// <summary>
	/// Seconds Special has been held; it is set back to zero only by a release or a fizzle.
	/// </summary>
	float secondaryChargeAmount;
	/// <summary>
	/// Time of the last Target press, compared on release to tell a tap from a hold.
	/// </summary>
	float lastThrustPressedTime;
	float lastSecondaryPressedTime;

	public float healDelay = 10f;
	public int healPerSecond = 10;
	/// <summary>
	/// Last time of stick input or positive damage; FixedUpdate heals only once healDelay seconds
	/// have passed since it.
	/// </summary>
	private float lastStickMotion;

	private int _cowboyKills;
	public int cowboyKills {
		get {
			return _cowboyKills;
		}
		set {
			_cowboyKills = value;
			if(killCountText!=null){
				// Rebuilds the label from scratch as one "x " per kill, so 3 kills give "x x x "
				// and a zero count leaves it empty.
				var t = string.Empty;
				for(int i=0;i<_cowboyKills;i++){
					t += "x ";
				}
				killCountText.text = t;
			}
		}
	}

	void Awake(){
		controller = GetComponent<FlightController>();
		puppet = controller.puppet;
		fighter = puppet.GetComponent<Fighter>();
		airfoil = puppet.GetComponent<Airfoil>();
		puppetDestroyable = puppet.GetComponent<Destroyable>();

		puppetDestroyable.OnDamagedEvent += OnPuppetDamaged;
		specialMount = puppet.transform.Find("special");
		killCountText = puppet.transform.Find("graphics/killcount").GetComponent<TextMesh>();
		// Assigning through the property also clears the label at start.
		cowboyKills = 0;
	}
	
	// Use this for initialization
	void Start(){
	}
	
	// Update is called once per frame
	void Update () {
		Vector2 stick = controller.GetCurrentStick();
		if(stick != Vector2.zero){
			lastStickMotion = Time.time;
		}
		
		if(controller.input.GetButtonDown("Target")){
			lastThrustPressedTime = Time.time;
		}
		if(controller.input.GetButtonDown("Target")){
			airfoil.Thrust(1);
		}else if(controller.input.GetButtonUp("Target")){
			// A release within 0.2 s of the press counts as a tap and fires the special mount; a
			// longer hold only thrusts.
			if(Time.time - lastThrustPressedTime <= 0.2f){
				specialMount.BroadcastMessage("Fire", SendMessageOptions.DontRequireReceiver);
			}
		}else{
			// Runs on any frame without a Target press or release, including while it is held, and
			// eases thrust back when the stick's vertical axis passes the threshold, e.g. |y| 0.9
			// over 0.8 applies -0.5.
			if(Mathf.Abs(stick.y) > throttleDownTurnThreshhold){
				airfoil.Thrust(-throttleDownSpeed);
			}
		}

		if(controller.input.GetButton("Fire")){
			// Primary fire is held back while Special is down, so the two weapon groups do not
			// fire together.
			if(!controller.input.GetButton("Special")){
				fighter.weaponInfos[0].weaponGroupRoot.BroadcastMessage("Fire");
			}
		}
		if(controller.input.GetButtonDown("Special")){
			Debug.Log("charging mah laser");
			// The charge effect appears at the first muzzle of weapon group 1 and is parented to
			// this object so it follows the craft.
			var spawnPos = fighter.weaponInfos[1].weaponGroupRoot.GetChild(0).position;
			var spawnRotation = fighter.weaponInfos[1].weaponGroupRoot.GetChild(0).rotation;
			var charger = Instantiate(secondaryChargeEffectPrefab, spawnPos, spawnRotation);
			secondaryChargeEffect = charger.transform;
			secondaryChargeEffect.parent = transform;
			lastSecondaryPressedTime = Time.time;

			secondaryChargeEffect.GetComponent<AudioSource>().clip = secondaryChargeUp;
			secondaryChargeEffect.GetComponent<AudioSource>().Play();
			secondaryChargeReady = false;
		}
		if(controller.input.GetButton("Special") && secondaryChargeEffect != null){
			// Charging runs up to secondaryChargeTime plus the fire window; with the defaults 1 +
			// 0.5 the shot is ready at 1 s and fizzles past 1.5 s.
			var maxCharge = secondaryChargeTime + secondaryFireWindow;
			if(secondaryChargeAmount < maxCharge){
				secondaryChargeAmount += Time.deltaTime;

				if(!secondaryChargeReady){
					// Visuals scale with the charge fraction; at 0.5 s of a 1 s charge this gives
					// start size 2.5, emission 50 and pitch 1.0.
					var secondaryChargePercent = secondaryChargeAmount/secondaryChargeTime;
					var MAX_PARTICLES = 100f;
					var MAX_SIZE = 5f;
					ParticleSystem particles = secondaryChargeEffect.GetComponent<ParticleSystem>();
					ParticleSystem glowParticles = secondaryChargeEffect.GetChild(0).GetComponent<ParticleSystem>();
					particles.startSize = MAX_SIZE * secondaryChargePercent;
					glowParticles.emissionRate = MAX_PARTICLES * secondaryChargePercent;
					float startPitch = 0.5f;
					float pitch = startPitch + secondaryChargePercent;
					secondaryChargeEffect.GetComponent<AudioSource>().pitch = pitch;
				}

				// The ready state is entered once per charge and swaps the rising loop for a
				// single ready sound.
				if(secondaryChargeAmount >= secondaryChargeTime && !secondaryChargeReady){
					secondaryChargeReady = true;
					var spawnPos = fighter.weaponInfos[1].weaponGroupRoot.GetChild(0).position;
					var spawnRotation = fighter.weaponInfos[1].weaponGroupRoot.GetChild(0).rotation;
					GameObject ready = Instantiate(secondaryChargeReadyPrefab, spawnPos, spawnRotation);
					ready.transform.parent = transform;
					secondaryChargeEffect.GetComponent<AudioSource>().pitch = 1f;
					secondaryChargeEffect.GetComponent<AudioSource>().Stop();
					secondaryChargeEffect.GetComponent<AudioSource>().PlayOneShot(secondaryChargeReadySound);
				}
			}else if(secondaryChargeAmount > 0){
				Debug.Log("FIZZLE! too late...");
				Destroy(secondaryChargeEffect.gameObject);
				secondaryChargeEffect = null;
				GetComponent<AudioSource>().PlayOneShot(secondaryChargeFizzle);
				secondaryChargeAmount = 0;
				secondaryChargeReady = false;
			}
		}else if(controller.input.GetButtonUp("Special") && secondaryChargeEffect != null){
			// Release fires only when ready; both outcomes reset the charge below.
			if(secondaryChargeReady){
				Debug.Log("FIRING mah laser");
				fighter.weaponInfos[1].weaponGroupRoot.BroadcastMessage("Fire");
				Destroy(secondaryChargeEffect.gameObject);
			}else{
				Debug.Log("FIZZLE! firing too soon...");
				Destroy(secondaryChargeEffect.gameObject);
				GetComponent<AudioSource>().Stop();
				GetComponent<AudioSource>().PlayOneShot(secondaryChargeFizzle);
			}

			secondaryChargeAmount = 0;
			secondaryChargeReady = false;
		}
	}

	void FixedUpdate(){
		// Heals through the same OnDamage message as hits, using negative damage rounded up per
		// step, e.g. 10 per second × 0.02 s = 0.2, giving 1 point each fixed step.
		if(Time.fixedTime - lastStickMotion >= healDelay){
			// Stops once full; Destroyable also caps any overshoot at hitPoints.
			if(puppetDestroyable.currentHitPoints < puppetDestroyable.hitPoints){
				var d = new DamageEvent();
				d.damage = -Mathf.CeilToInt(healPerSecond * Time.fixedDeltaTime);
				d.owner = puppet.gameObject;
				d.team = puppetDestroyable.team;
				puppetDestroyable.SendMessage("OnDamage", d);
			}
		}
	}

	/// <summary>
	/// Damage restarts the heal delay (the healing itself, negative damage, does not). It uses
	/// fixedTime to match the FixedUpdate check.
	/// </summary>
	void OnPuppetDamaged(DamageEvent d){
		if(d.damage > 0){
			lastStickMotion = Time.fixedTime;
		}
	}

	void OnKillAdded(GameObject victim){
		// Only victims tagged Player add to the shown count.
		if(victim.CompareTag("Player")){
			cowboyKills++;
		}
	}
}
