/*
 * Keeps a Weapon locked and fires it only through Discharge. Fire starts a charge with sound and
 * particles if the clip is non-empty; while autoCharge is on, FixedUpdate fills the charge over
 * chargeTime seconds. At full charge with fireWhenCharged set, the weapon is unlocked for one
 * shot, locked again and reset.
 */
using UnityEngine;

public class ChargeUpWeapon : MonoBehaviour {

	public float chargeTime = 1.0f;
	public float fizzleAfterCharge;
	public bool autoCharge;
	public bool fireWhenCharged;
	public AudioClip chargeUpSound;
	public ParticleSystem[] particles;

	private bool firePressed;
	private float currentChargePower;
	private Weapon weapon;
	private AudioSource audio;

	private void Awake() {
		weapon = GetComponent<Weapon>();
		weapon.locked = true;
	}

	void Start () {
		Reset();
	}

	void FixedUpdate () {
		if (autoCharge && firePressed) {
			if (currentChargePower < 1.0f) {
				// With chargeTime 2, the charge reaches 1 after two seconds; the clamp keeps it
				// from going past 1.
				currentChargePower += Time.deltaTime / chargeTime;
				currentChargePower = Mathf.Clamp01(currentChargePower);
			}
		}

		if (currentChargePower >= 1.0f) {
			if (fireWhenCharged) {
				Discharge();
			}
		}
	}

	private void Fire() {
		if (!firePressed && weapon.clipSize > 0) {
			firePressed = true;
			GetComponent<AudioSource>().Play();

			for (int i = 0; i < particles.Length; i++) {
				particles[i].gameObject.SetActive(true);
			}
		}
	}

	private void Discharge() {
		if (currentChargePower >= 1.0f) {
			weapon.locked = false;
			weapon.Fire();
			weapon.locked = true;
			Reset();
		}
	}

	private void Reset() {
		currentChargePower = 0;
		firePressed = false;
		
		for (int i = 0; i < particles.Length; i++) {
			particles[i].gameObject.SetActive(false);
		}
	}


}
