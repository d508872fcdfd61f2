/*
 * On OnKill, marks itself destroyed and notifies the Director by message.
 */
using UnityEngine;

public class CommandCenter : MonoBehaviour {

	public bool isDestroyed {get; private set;}

	void Start () {
		isDestroyed = false;
	}

	void OnKill() {
		Destroy(this);
		isDestroyed = true;
		Director.Instance.SendMessage("OnCommandCenterDeath");
	}
}
