/*
 * Carries a template name; its tooltip describes matching the name against a built-in aero so that
 * aero's stats are taken over.
 */
using UnityEngine;

namespace SkyRogueModTool
{
    public class CustomAeroTemplate : MonoBehaviour
    {
        [Tooltip("If this matches a built-in aero name, the Airfoil, Destroyable, etc stats will be changed to match that aero\r\n" +
            "            ex: 'Aeroplane_falke' will match the Falke")]
        public string templateName = string.Empty;
    }
}
