/*
 * Caps how many attackers may engage this object at once. Attackers ask for a slot with
 * RequestAttack and give it back with Remove. A negative maxAttackers removes the cap.
 */
using UnityEngine;
using System.Collections.Generic;

public class AIAttackerLimit : MonoBehaviour
{
   public int maxAttackers = 3;

   List<Transform> attackers = new List<Transform>();

   public bool RequestAttack(Transform attacker)
   {
      if (maxAttackers < 0)
         return true;

      // Destroyed attackers compare equal to null, so purging them first frees their slots before
      // the count is checked.
      Cleanup();
      // An attacker that is already admitted keeps its slot without being counted twice.
      if(attackers.Contains(attacker))
      {
         return true;
      }

      if (attackers.Count < maxAttackers)
      {
         Add(attacker);
         return true;
      }

      return false;
   }

   void Add(Transform attacker)
   {
      if (!attackers.Contains(attacker))
      {
         attackers.Add(attacker);
      }
   }

   public void Remove(Transform attacker)
   {
      attackers.Remove(attacker);
   }

   void Cleanup()
   {
      for (int i = 0; i < attackers.Count; i++)
      {
         if (attackers[i] == null)
         {
            attackers.RemoveAt(i);
            // The index steps back after RemoveAt so the element that shifts into slot i is not
            // skipped.
            i--;
         }
      }
   }
}
