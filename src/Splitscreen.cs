using UnityEngine;

/// <summary>
/// Splits the screen between the players' flight cameras: with the vertical split option player 1
/// gets the left half and player 2 the right half, otherwise player 1 gets the top half and player 2
/// the bottom half. The Director enables it when more than one player plays.
/// </summary>
public class Splitscreen : MonoBehaviour
{
    void Start()
    {
        FlightController[] controls = GetComponent<Director>().playerControls;
        for (int i = 0; i < controls.Length; i++)
        {
            Rect half = GameSettings.options.verticalSplit ? new Rect(i * 0.5f, 0f, 0.5f, 1f) : new Rect(0f, 0.5f - i * 0.5f, 1f, 0.5f);
            // The far camera under the world camera takes the same half.
            foreach (Camera cam in controls[i].flightCamera.GetComponentsInChildren<Camera>(true))
            {
                cam.rect = half;
            }
        }
    }
}
