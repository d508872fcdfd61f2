/*
 * Requires a CustomWeapon; holds proximity, a delay defaulting to 1, an effect prefab and a
 * round-robin targeting flag.
 */
using UnityEngine;

namespace SkyRogueModTool
{
    [RequireComponent(typeof(CustomWeapon))]
    public class CustomMIRVSpawner : MonoBehaviour
    {
        public float proximity;
        public float delay = 1;
        public GameObject effectPrefab;
        public bool roundRobinTargets;
    }
}
