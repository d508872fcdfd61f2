using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class WingmanSpawner : MonoBehaviour
{
	public int team = 1;
	public PlayerControls playerControls;
	public float spacing = 100.0f;
	public Fighter startingTarget;
	public bool isMissionObjective;
	public string setFlagWhenDestroyed;
	public EnemyDescription[] descriptions;

	private List<Fighter> spawned;

	private int killed;

	private CustomMissionSetFlagWhenDestroyed flagger;

	void Start()
	{
		DoSpawn();
		if (!string.IsNullOrEmpty(setFlagWhenDestroyed))
		{
		    flagger = gameObject.AddComponent<CustomMissionSetFlagWhenDestroyed>();
		    flagger.flag = setFlagWhenDestroyed;
		}
	}

	void DoSpawn()
	{
		Vector3 offset = transform.position;

		spawned = new List<Fighter>();

		for (var i = 0; i < descriptions.Length; ++i)
		{
			var description = descriptions[i];

			var spawnedFighter = AirbaseSpawner.SpawnFighter(description, offset, transform.rotation, team);

			spawned.Add(spawnedFighter);
			
			if (isMissionObjective)
			{
				spawnedFighter.gameObject.AddComponent<CommandCenter>();
			}
			
			spawnedFighter.GetComponent<Destroyable>().OnDestroyableKilled += OnDestroyableKilled;

			// Offset is taken from the spawner position, so each wingman is placed relative to the
			// leader.
			offset = transform.position + GetOffset(transform, i, spacing);

			if (startingTarget != null)
			{
				AIFlyer ai = spawnedFighter.GetComponentInChildren<AIFlyer>();

				if (ai != null)
				{
					ai.combatTarget = startingTarget.transform;
				}
			}
		}

		if (playerControls != null)
		{
			playerControls.wingmen = spawned.ToArray();
		}
	}

	/// <summary>
	/// Alternates wingmen left and right at ±135° from the flat heading, two per spacing step,
	/// moving back one spacing per group of six.
	/// </summary>
	public static Vector3 GetOffset(Transform leader, int myFollowerIndex, float formationSpacing)
	{
		// angle is the angle of the positions on the line either to the right or left of the leader
		float angle = 135.0f;
		float spacing = formationSpacing;
		// max groups is the number of aircraft that will fit on the line on either side of the lead
		int maxGroups = 6;

		// my followerIndex is the index of this aircraft in the wingmen array plus 1
		// (matches the followerId convention)
		int followerIndex = myFollowerIndex + 1;


		// group is which group of aircraft this one belongs to (all in all you can have 12
		// aircraft follow), so this is used to determine how many rows of aircraft there are
		int group = Mathf.FloorToInt(myFollowerIndex / maxGroups);
		followerIndex -= maxGroups * group;

		Vector3 factoredForward = leader.forward;
		// Flattened so pitch does not tilt the formation.
		factoredForward.y = 0;
		Quaternion baseRot = Quaternion.LookRotation(factoredForward, Vector3.up);



		// figure out which side to put this person on relative to the leader
		if(followerIndex % 2 != 0)
		{
			angle *= -1;
		}

		Vector3 offset = Vector3.zero;
		float spawnAngle = baseRot.eulerAngles.y + angle;

		// get the offset by using the angle of the aircraft
		offset.x += Mathf.Sin(spawnAngle * Mathf.Deg2Rad) * formationSpacing * ((followerIndex + 1) / 2);
		offset.z += Mathf.Cos(spawnAngle * Mathf.Deg2Rad) * formationSpacing * ((followerIndex + 1) / 2);

		// offset more if there are more rows based on the form spacing
		if(group > 0)
		{
			float rearSpawnAngle = baseRot.eulerAngles.y + 180;
			offset.x += Mathf.Sin(rearSpawnAngle * Mathf.Deg2Rad) * spacing * group;
			offset.z += Mathf.Cos(rearSpawnAngle * Mathf.Deg2Rad) * spacing * group;
		}

		return offset;
	}

	private void OnDestroyableKilled(Destroyable destroyable)
	{
		killed++;

		// Every spawned fighter must die before the flag fires and this spawner is removed.
		if (killed >= spawned.Count)
		{
			if (flagger != null)
			{
				flagger.OnKill();
			}
			Destroy(gameObject);
		}
	}
}
