/*
 * Runs a boss fight through the Shroud, Arms, Jumpjet and Win stages using event subscriptions,
 * timed Invokes, a coroutine and polling in Update. Killing the shroud reveals the mecha.
 * Destroying every arm starts the jumpjet launch. When the launch completes, the core and flak
 * turret are enabled, and killing the core ends the island through gameRules.
 */
using UnityEngine;
using System.Collections;

public enum MechaBossStage { Shroud, Arms, Jumpjet, Win }

public class MechaBossStages : MonoBehaviour
{
	public EndBossGameRules gameRules;

	public Destroyable mechaShroud;
	public Destroyable mechaCore;
	public Transform mechaRoot;
	public MechaMover mecha;
	public AITower    mechaAI;
	
	public Destroyable[] mechaArms;

	public Destroyable flakTurretDestroyable;
	public AITower flakTurretAI;

	public Animation jumpjetAnim;

	[Header("Audio")]
	public AudioSource mechaAudio;
	public AudioClip roar;
	public AudioClip roarPissed;

	public MechaBossStage currentStage = MechaBossStage.Shroud;

	Transform mechaShroudTransform;

	void Awake()
	{
		// The mecha stays hidden until the shroud dies. The shroud's transform is cached so
		// RemoveShroud can destroy it later.
		mechaRoot.gameObject.SetActive(false);
		mechaShroudTransform = mechaShroud.transform;
	}

	void Start()
	{
		OnBossBegin();
	}

	void OnBossBegin()
	{
		mechaCore.gameObject.SetActive(false);
		currentStage = MechaBossStage.Shroud;
		mechaShroud.OnDestroyableKilled += OnShroudKilled;

		flakTurretDestroyable.enabled = false;
		flakTurretAI.enabled = false;
	}

	void OnShroudKilled(Destroyable deadGuy)
	{		
		currentStage = MechaBossStage.Arms;
		
		mechaRoot.gameObject.SetActive(true);
		// Unsubscribing makes the shroud handler fire only once.
		mechaShroud.OnDestroyableKilled -= OnShroudKilled;

		Director.Instance.whiteIn.OnTransitionOut();
		
		// The delays are staggered: the shroud is removed at 1.5 s, the AI looks for a target at
		// 2.5 s, and the arms do so at 3.5 s.
		Invoke("RemoveShroud", 1.5f);
		mechaAI.Invoke("CheckForTarget", 2.5f);
		Invoke("EnableArms", 3.5f);
	}

	void RemoveShroud ()
	{
		mechaAudio.PlayOneShot(roar);
		Director.Instance.whiteIn.OnTransitionIn();
		Destroy(mechaShroudTransform.gameObject);
	}

	void EnableArms ()
	{
		mechaAI.BroadcastMessage("CheckForTarget");
	}

	void OnArmsKilled()
	{
		currentStage = MechaBossStage.Jumpjet;
		StartCoroutine(DoJumpjetTransition());
	}

	void OnLaunchComplete()
	{
		mechaCore.OnDestroyableKilled += OnBossKilled;
		mechaCore.gameObject.SetActive(true);

		flakTurretDestroyable.enabled = true;
		flakTurretAI.enabled = true;
	}

	IEnumerator DoJumpjetTransition()
	{
		AITower aiTower = mechaRoot.GetComponentInChildren<AITower>();

		iTween.RotateTo(aiTower.gameObject, mechaRoot.rotation.eulerAngles, 3f);

		// Only the AITower component is destroyed, so the object keeps turning under iTween.
		Destroy(aiTower);

		jumpjetAnim.Play();

		mechaAudio.PlayOneShot(roarPissed);

		// The launch waits 3 s so the rotation and animation can play first.
		yield return new WaitForSeconds(3f);

		mecha.OnLaunchComplete += OnLaunchComplete;
		mecha.Launch();
	}

	void OnBossKilled(Destroyable deadGuy)
	{
		mechaAudio.PlayOneShot(roarPissed);
		mecha.ToggleJumpJets(true);
		mecha.enabled = false;

		currentStage = MechaBossStage.Win;

		gameRules.OnIslandEnded();
	}

	void NextStage()
	{
		if (currentStage == MechaBossStage.Shroud)
		{
			// Ctrl+B in the editor skips a stage. It kills the shroud, or wins from Jumpjet, and
			// does nothing in Arms or Win.
			mechaShroud.SendMessage("OnKill");
		}
		else if (currentStage == MechaBossStage.Jumpjet)
		{
			OnBossKilled(null);
		}
	}

	void Update()
	{
		if (Application.isEditor&& Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.B))
		{
			NextStage();
		}

		if (currentStage == MechaBossStage.Arms)
		{
			bool allArmsDead = true;
			
			for (int i = 0; i < mechaArms.Length; i++)
			{
				// Destroyed arms compare equal to null in Unity, so an empty array counts as all
				// dead. Once the stage changes, this check stops, so OnArmsKilled runs once.
				if (mechaArms[i] != null)
				{
					allArmsDead = false;
					break;
				}
			}
			
			if (allArmsDead)
			{
				OnArmsKilled();
			}
		}
	}
}
