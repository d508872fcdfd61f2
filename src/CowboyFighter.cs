/*
 * Drives a damage smoke effect on a fighter from its Destroyable's health. Start records the
 * particle system's authored emission rate as the maximum and silences it. Each damage event then
 * rescales emission from the current health fraction.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CowboyFighter : MonoBehaviour {
	public float damageTrailThreshhold = 0.5f;
	public int maxDamageTrailCount = 3;
	public GameObject damageTrailPrefab;
	private Destroyable destroyable;
	private ParticleSystem damageParticles;
	private Stack<Transform> damageTrails;
	private float maxDamageParticles;

	void Start () {
		damageTrails = new Stack<Transform>();
		destroyable = GetComponent<Destroyable>();
		damageParticles = transform.Find("graphics").GetComponentInChildren<ParticleSystem>();
		if(damageParticles != null){
			maxDamageParticles = damageParticles.emissionRate;
			damageParticles.emissionRate = 0;
		}

		destroyable.OnDamagedEvent += OnDamaged;
	}

	/// <summary>
	/// Emission stays zero above the threshold and grows linearly to full at zero health; with
	/// threshold 0.5 and health 0.25, damagePercent is 1 − 0.5 = 0.5, half the maximum. Healing
	/// above the threshold sets it back to zero.
	/// </summary>
	void OnDamaged(DamageEvent d){
		var health = (float)destroyable.currentHitPoints / (float)destroyable.hitPoints;
		float damagePercent = 0;

		if(health < damageTrailThreshhold){
			damagePercent = 1 - (health / damageTrailThreshhold);
		}

		if(damageParticles != null){
			damageParticles.emissionRate = maxDamageParticles * damagePercent;
		}
	}
}
