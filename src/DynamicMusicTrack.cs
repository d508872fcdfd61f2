/*
 * Music data for switching between flight and combat tracks. It holds transition points and
 * optional transition clips for each direction.
 */
using UnityEngine;

public class DynamicMusicTrack : ScriptableObject {

    public AudioClip flightMusic;
    public AudioClip combatMusic;

	public float[] transitionTimes;
	public bool playTransitionClips;
	public AudioClip[] flightToCombatTransitions;
	public AudioClip[] combatToFlightTransitions;

	public float crossFadeDuration = 2f;

	public AudioClip GetClipForTransition(int destinationTrack, int transitionIndex) {
		if (!playTransitionClips)
			return null;

		AudioClip[] transitions;
		// Destination 0 means flight, so the combat-to-flight clips are used; any other value
		// means combat.
		if (destinationTrack == 0) {
			transitions = combatToFlightTransitions;
		} else {
			transitions = flightToCombatTransitions;
		}
		return transitions[transitionIndex];
	}

	/// <summary>
	/// Picks the nearest transition time that is strictly later than the current time plus
	/// minimumDelay. For times [10, 30, 50], current time 25 and delay 4, the distances are -19, 1
	/// and 21, so index 1 is chosen. If no time lies ahead, index 0 is returned with a warning.
	/// </summary>
	public int GetClosestTransitionIndex(AudioSource currentSource, float minimumDelay) {
		// Choose the closest forward transition point to the current time point + re-entry time
		float currentTime = currentSource.time;
		float minDistance = float.PositiveInfinity;
		int transitionIndex = -1;
		if (transitionTimes == null || transitionTimes.Length == 0)
			return -1; //just check at the end of the track

		for (int i = 0; i < transitionTimes.Length; i++) {
			float distance = (transitionTimes[i] - (currentTime + minimumDelay));
			if (distance > 0 && distance < minDistance) {
				minDistance = distance;
				transitionIndex = i;
			}
		}
		if (minDistance == float.PositiveInfinity) {
			minDistance = currentSource.clip.length;
			transitionIndex = 0;
			Debug.LogWarning("Choosing beginning of track as transition point because I can't find a good one");
		}
		return transitionIndex;
	}

	/// <summary>
	/// Index 0 always means the end of the clip. For length 120 and time 100 this returns 20. Any
	/// other index gives the seconds until that transition time, so 30 minus 25 gives 5.
	/// </summary>
	public float GetTransitionStartTime(int transitionIndex, AudioSource currentSource) {
		if (transitionIndex == 0) {
			return currentSource.clip.length - currentSource.time;
		} else {
			return transitionTimes[transitionIndex]-currentSource.time;
		}
	}
}
