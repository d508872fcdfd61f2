/*
 * Finds the nearest living enemy of one kind (air or ground) to a source transform by scanning
 * every Destroyable and keeping the one with the smallest squared distance. It uses the Director's
 * target list when a Director exists, and otherwise searches the scene.
 */
using UnityEngine;
using System.Collections.Generic;

public class AI : MonoBehaviour
{
   public static Transform GetClosestTarget(Transform source, int team, bool horizontalRange, bool groundOnly)
   {
      float closestDistance = float.PositiveInfinity;
      Transform closestTarget = null;

      List<Destroyable> targetList;

      if (Director.Instance != null)
      {
         targetList = Director.Instance.targets;
      }
      else
      {
         // Fallback when no Director exists: it searches the whole scene for Destroyable
         // components on each call.
         targetList = Utils.CopyList(GameObject.FindObjectsOfType<Destroyable>());
      }

      foreach (var target in targetList)
      {
         if (target.currentHitPoints <= 0)
            continue;

         if (team == target.team)
            continue;

         // With groundOnly false only air targets pass, and with groundOnly true only non-air
         // targets pass, so no single call returns both kinds.
         if ((!groundOnly && target.isAirTarget) || groundOnly && !target.isAirTarget)
         {


            float distance = 0;

            // Horizontal range ignores height. Squared distances rank the same as real ones, so
            // offsets of (3,4) and (5,0) give 25 and 25 and tie.
            if (horizontalRange)
            {
               Vector2 targetHPos = new Vector2(target.transform.position.x, target.transform.position.z);
               Vector2 sourceHPos = new Vector2(source.transform.position.x, source.transform.position.z);
               distance = (targetHPos - sourceHPos).sqrMagnitude;
            }
            else
            {
               distance = (target.transform.position - source.transform.position).sqrMagnitude;
            }


            if (distance < closestDistance)
            {
               closestDistance = distance;
               closestTarget = target.transform;
            }
         }
      }

      // Null when every candidate is dead, on the same team or of the wrong kind.
      return closestTarget;
   }
}
