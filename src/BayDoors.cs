/*
 * Swings two doors in opposite directions around z every frame until they reach the open limit or
 * close. For example, with limit 100 the doors count as open once left z ≤ 260 and right z ≥ 100.
 */
using UnityEngine;

public class BayDoors : MonoBehaviour
{
    public bool open;
    public Transform leftDoor;
    public Transform rightDoor;
    public float openSpeed = 10f;
    public float limit = 100f;

    public bool isOpened { get { return leftDoor.rotation.eulerAngles.z <= 360 - limit && rightDoor.rotation.eulerAngles.z >= limit; } }
    /// <summary>
    /// Closed means each door has swung back to or past 0 on its own side.
    /// </summary>
    public bool isClosed { get { return Mathf.DeltaAngle(0f, leftDoor.rotation.eulerAngles.z) >= 0 && Mathf.DeltaAngle(0f, rightDoor.rotation.eulerAngles.z) <= 0; } }

    void Update()
    {
        if (open && !isOpened)
        {
            leftDoor.Rotate(0f, 0f, Time.deltaTime * -openSpeed);
            rightDoor.Rotate(0f, 0f, Time.deltaTime * openSpeed);
        }
        else if (!open && !isClosed)
        {
            leftDoor.Rotate(0f, 0f, Time.deltaTime * openSpeed);
            rightDoor.Rotate(0f, 0f, Time.deltaTime  *-openSpeed);
        }
    }
}
