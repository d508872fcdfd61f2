/*
 * Keeps a list of objects around the player or players by wrapping them across a box centred on
 * the players. In splitscreen the box is centred on the players' average position. The wrapping is
 * skipped while the players are farther apart than maxDivergence allows.
 */
using UnityEngine;
using System.Collections.Generic;

public class DynamicObjectContainer : MonoBehaviour
{
	public Bounds bounds;
	public List<Transform> objects = new List<Transform>();

	float maxDivergence; //for splitscreen

	void Start() {
		// maxDivergence is a squared length, to match the squared distances it is compared with. A
		// size of (1000, 200, 1000) gives a half-size of (500, 100, 500) and a value of 510000.
		maxDivergence = (bounds.size * 0.5f).sqrMagnitude;
	}

	void Update() {
		if (objects.Count > 0) {
			ContainObjectsInBounds(objects, bounds, maxDivergence);
		}
	}

// STATIC

	public static void ContainObjectsInBounds(List<Transform> objects, Bounds bounds, float maxDivergence) { 

		int playerCount = 0;
		Vector3 sum = Vector3.zero;
		float maxDistance = 0f;
		if (GameSettings.multiplayerMethod == MultiplayerMethod.Splitscreen) {
			//grab average position
			foreach(var player in Director.Instance.players) {
				if (player != null) {
					playerCount++;
					sum += player.transform.position;
				}
			}
			
			//grab max distance
			foreach(var player in Director.Instance.players) {
				if (player != null) {
					// maxDistance holds the squared distance from the average position to the
					// farthest non-null player.
					float sqrDist = (player.transform.position - sum / playerCount).sqrMagnitude;
					if (sqrDist > maxDistance) {
						maxDistance = sqrDist;
					}
				}
			}
		}
		else {
			if (Director.Instance != null && Director.Instance.players.Length > 0 
			&& Director.Instance.players[0] != null) {
				playerCount = 1;
				sum = Director.Instance.players[0].transform.position;
				maxDistance = 0f;
			}
		}

		// With no non-null player, playerCount stays 0 and nothing moves, which avoids dividing by
		// zero.
		if (playerCount > 0 && maxDistance < maxDivergence) {
			//Center bounds on player
			Vector3 midPoint = sum/playerCount;
			bounds.center = midPoint;

			for (int i = 0; i < objects.Count; i++) {

				//center all game objects in bounds
				WrapInsideSquare(objects[i], midPoint, bounds);
			}
		}
	}

	/// <summary>
	/// Wraps only on x and z, one box width per call, with a 10-unit margin that keeps objects near
	/// the edge from flipping back and forth. With extents.x 500 and centre 0, an object at x 520
	/// moves to -480; one at 505 stays where it is.
	/// </summary>
	static void WrapInsideSquare(Transform obj, Vector3 center, Bounds bounds) {

		float halfX = bounds.extents.x;
		float halfZ = bounds.extents.z;
		Vector3 objPosition = obj.position;
		float diffX = objPosition.x - center.x;
		float diffZ = objPosition.z - center.z;
		float errorMargin = 10f;

		if (diffX > halfX + errorMargin) {
			objPosition.x -= (halfX*2);
			obj.position = objPosition;
		} else if (diffX < -halfX - errorMargin) {
			objPosition.x += (halfX*2);
			obj.position = objPosition;
		}
		if (diffZ > halfZ + errorMargin) {
			objPosition.z -= (halfZ*2);
			obj.position = objPosition;
		} else if (diffZ < -halfZ - errorMargin) {
			objPosition.z += (halfZ*2);
			obj.position = objPosition;
		}
	}

}
