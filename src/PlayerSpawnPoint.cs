/*
 * Marks a spawn position in the scene for the given player number.
 */
using UnityEngine;

public class PlayerSpawnPoint : MonoBehaviour
{
    public int playerNumber = 1;
}
