using UnityEngine;
using Rewired;

public class SixAxisMenu : MonoBehaviour {
	/// <summary>
	/// This class only declares fields. Nothing here reads or writes them.
	/// </summary>
	public FlightController controls;
	public Transform indicator;
	public Transform safetyGuideline;

	Rewired.Player input;
	//used to make sure we don't turn on and off sixaxis controls too much
	bool canActivateSixAxis = true;
}
