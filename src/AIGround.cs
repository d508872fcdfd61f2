using UnityEngine;

/// <summary>
/// Marks a ground unit's AI; Destroyable removes it when the unit is killed.
/// </summary>
public class AIGround : MonoBehaviour
{
}
