/*
 * When an object named Foxrunner enters this trigger, the level generator starts its next
 * sub-level.
 */
using UnityEngine;

public class LevelEndTrigger : MonoBehaviour
{
    void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.name == "Foxrunner") {
            FoxRunLevelGenerator generator = FindObjectOfType<FoxRunLevelGenerator>();
            generator.StartNextSubLevel();
        }
    }
}
