/*
 * Runs one frame of an AI fighter's dogfight against its current combat target. Each frame it
 * picks a weapon, then either engages or disengages. Engaging banks toward the target, or a
 * lead-predicted point, and fires salvos. Disengaging levels the aircraft out. The fields persist
 * across frames: firedBullets and lastFireTime cap salvo length, while levelTime and
 * combatBankTime time how long each substate has lasted. The code dereferences combatTarget
 * without a check, so it must be non-null whenever this state updates.
 */
using UnityEngine;
using SkyRogue;

public class AIAirCombatState : AIState
{

   int firedBullets = 0;
   float lastFireTime;
   AISubState state;
   float levelTime;
   float combatBankTime;

   public override void OnUpdate(float deltaTime)
   {

      AIFlyer ai = stateMachine.ai;
      float engageTime = ai.engageTime;
      int salvoSize = ai.salvoSize;
      Transform fightTarget = ai.combatTarget;

      Airfoil airfoil = stateMachine.airfoil;
      Fighter fighter = stateMachine.fighter;
      LockOn seek = fighter.GetComponent<LockOn>();

      // The weapon is chosen again every frame, so the choice follows the target's range and type
      // as they change.
      fighter.currentWeaponInfo = GetBestWeapon(fightTarget.GetComponent<Destroyable>());

      float fireRange = fighter.currentWeaponInfo.range;

      // The salvo counter resets once engageTime seconds pass since the last shot. For example,
      // with engageTime 3 and a last shot at 10.0, the count resets at 13.0.
      if (Time.time - lastFireTime >= engageTime)
      {
         firedBullets = 0;
      }

      // A full salvo forces a disengage and restarts both substate timers.
      if (firedBullets >= salvoSize)
      {
         state = AISubState.Disengage;
         levelTime = 0;
         combatBankTime = 0;
      }

      Vector3 delta = fightTarget.position - airfoil.transform.position;
      float distance = delta.magnitude;
      // Collision avoidance: within twice the target's size, and with headings more than 90
      // degrees apart, the fighter banks toward a point 100 units off its right wing and reverses
      // thrust. The rest of the frame is then skipped.
      if (distance < ai.combatTargetSize * 2 && Vector3.Angle(fighter.transform.forward, fightTarget.forward) > 90)
      {
         Vector3 bankOff = fighter.transform.TransformDirection(Vector3.right * 100);
         ai.BankTo(fighter.transform.position + bankOff);
         airfoil.Thrust(-1);
         return;
      }

      // The fighter re-engages when the target is beyond weapon range or after levelling for
      // engageTime. Otherwise, turning inside range for dogfightTime seconds ends in a disengage.
      if (distance > fireRange || levelTime >= engageTime)
      {
         state = AISubState.Engage;
         levelTime = 0;
      }
      else if (combatBankTime >= ai.dogfightTime)
      {
         state = AISubState.Disengage;
         combatBankTime = 0;
         levelTime = 0;
      }


      if (state == AISubState.Engage)
      {
         Vector3 predictedPosition = fightTarget.position;
         if (ai.leadAmount > 0)
         {
            predictedPosition = Weapon.GetPredictedPosition(fightTarget, distance, fighter.currentWeaponInfo.speed, ai.leadAmount);
         }
         // When BankTo returns true the throttle goes up. Otherwise it eases back, and time spent
         // inside fire range accumulates toward dogfightTime.
         if (ai.BankTo(predictedPosition))
         {
            if (ai.useThrottle > 0) airfoil.Thrust(1 * ai.useThrottle);
         }
         else
         {
            if (distance <= fireRange)
            {
               combatBankTime += Time.deltaTime;
            }

            if (ai.useThrottle > 0) airfoil.Thrust(-0.2f * ai.useThrottle);
         }

         fighter.guidedTarget = fightTarget;


         bool shootMissiles = false;
         // With an enabled LockOn, firing needs a lock on this exact target. Without one, the
         // target must be in range and within three times the weapon's targetCone of the nose.
         if (seek != null && seek.enabled)
         {
            if (seek.isLockedOn && seek.guidedTarget == fightTarget)
            {
               shootMissiles = true;
            }
         }
         else if (distance <= fighter.currentWeaponInfo.range
            && Vector3.Angle(fighter.transform.forward, delta) <= (fighter.currentWeaponInfo.targetCone * 3))
         {
            shootMissiles = true;
         }

         // This stops the shot that would exceed salvoSize.
         if (firedBullets >= salvoSize)
            shootMissiles = false;

         if (shootMissiles)
         {
            // Every component under the weapon group root receives the Fire message, so all
            // weapons in the group fire together.
            fighter.currentWeaponInfo.weaponGroupRoot.BroadcastMessage("Fire");
            lastFireTime = Time.time;
            firedBullets++;
         }
      }

      else
      {
         levelTime += Time.deltaTime;
         ai.LevelPitch();
         ai.LevelOff(0);
         if (ai.useThrottle > 0) airfoil.Thrust(1 * ai.useThrottle);
      }
   }

   /// <summary>
   /// Starts from slot 0 and returns it at once when there is only one weapon or no target. Each
   /// slot is then checked, and slots that are null, of the wrong aspect (Both or the default
   /// aspect match any target), with a clipSize of 0, or out of range are skipped. The last slot
   /// that passes wins, except that a passing slot 0 ends the scan, so slot 0 is preferred whenever
   /// it is usable. If nothing passes, slot 0 is still returned.
   /// </summary>
   WeaponDescription GetBestWeapon(Destroyable target)
   {
      AIFlyer ai = stateMachine.ai;
      Fighter fighter = stateMachine.fighter;

      WeaponDescription weapoon = fighter.weaponInfos[0];
      if (fighter.weaponInfos.Length <= 1)
         return weapoon;

      if (target == null)
         return weapoon;

      GuidanceAspect targetAspect = GuidanceAspect.Ground;
      if (target.isAirTarget)
         targetAspect = GuidanceAspect.Air;

      float distance = Vector3.Distance(fighter.transform.position, target.transform.position);

      for (int i = 0; i < fighter.weaponInfos.Length; i++)
      {
         WeaponDescription currentDescription = fighter.weaponInfos[i];
         if (currentDescription == null)
            continue;

         if (!(currentDescription.guidanceAspect == GuidanceAspect.Both || currentDescription.guidanceAspect == default(GuidanceAspect) || currentDescription.guidanceAspect == targetAspect))
            continue;

         if (currentDescription.clipSize == 0)
            continue;

         if (distance > currentDescription.range)
            continue;


         weapoon = currentDescription;
         if (i == 0)
            break;
      }

      return weapoon;
   }
}
