using UnityEngine;
using UnityEngine.EventSystems;

// Sends a message to the Director instance or the objects set in the 'recipient'
// variable.
public class SendMessage : MonoBehaviour {

	// drag a transform here and GUIMessage.Send will send 'message' to it
	public Transform recipient;

	// what message to send (i.e. Reset)
	public string message;

	// what argument to send in addition to the message
	public string argument;

	// wait this time once Start() is called
	public float delay;

	// if true, 'message' is an EventSystem event, converts Send to SubmitEvent and sends to GameObject
	// specified by 'recipient' instead
	public bool useEvent;

	private void Start()
	{
		// A delay of zero or less sends immediately from Start.
		if (delay > 0f)
			Invoke("Send", delay);
		else
			Send();
	}

	public void Send() // can also be called by Unity's Button OnClick()
	{
		if (useEvent)
		{
			// Event mode needs 'recipient' set. The Director fallback below applies only to plain
			// messages.
			ExecuteEvents.Execute(recipient.gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.submitHandler);
		}
		else
			SendGUIMessage(message, argument);
	}

	private void SendGUIMessage(string message, string argument)
	{
		// Sending "Send" to its own object would call Send again and recurse without end.
		if (recipient == this.transform && message == "Send") {
			Debug.LogError("GUIControl tried to send an 'OnGUI' message to itself! It would cause an infinite loop, ignoring it!");
			return;
		}
		
		// The fallback is stored in 'recipient', so later sends reuse the Director.
		if (recipient == null)
			recipient = Director.Instance.transform;
		
		// An empty argument sends with no parameter, so receivers that take no arguments still
		// match.
		if (string.IsNullOrEmpty(argument))
			recipient.gameObject.SendMessage(message);
		else
			recipient.gameObject.SendMessage(message, argument);
	}
}
