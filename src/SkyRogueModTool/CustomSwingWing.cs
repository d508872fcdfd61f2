/*
 * Requires a CustomAirfoil; references the left wing, right wing and engine section transforms,
 * with swing limits (maximum default 35) and push amounts for the wings and the engine.
 */
using UnityEngine;

namespace SkyRogueModTool
{
    [RequireComponent(typeof(CustomAirfoil))]
    public class CustomSwingWing : MonoBehaviour
    {
        public Transform wingRight;
        public Transform wingLeft;
        public Transform engineSection;

        public float minWingSwing;
        public float maxWingSwing = 35;
        public float maxWingPush;
        public float maxEnginePush = -0.05f;
    }
}
