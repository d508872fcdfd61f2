/*
 * Multiplies an aircraft's Airfoil and Destroyable stats by fixed factors when Load is called,
 * where a factor of 1 leaves a stat unchanged. Load multiplies again on every call, so two calls
 * compound the factors.
 */
using UnityEngine;
using System.Collections.Generic;

public class AeroMod : MonoBehaviour
{
   public float hitpoints = 1;
   public float thrust = 1;
   public float acceleration = 1;
   public float maneuver = 1;
   public float climbRate = 1;
   public float diveRate = 1;

   public Dictionary<string, float> multipliers;

   private Airfoil airfoil;
   private Destroyable destroyable;


   // Use this for initialization
   void Awake()
   {
      airfoil = GetComponent<Airfoil>();
      destroyable = GetComponent<Destroyable>();
   }

   public void Load()
   {
      // Hit points are floored after scaling. For example, 150 * 1.25 = 187.5 becomes 187.
      destroyable.hitPoints = Mathf.FloorToInt(destroyable.hitPoints * hitpoints);

      // The thrust factor scales both maximum thrust and maximum speed.
      airfoil.maxThrust *= thrust;
      airfoil.maxSpeed *= thrust;

      airfoil.throttleChangeSpeed *= acceleration;
      airfoil.yprSpeed *= maneuver;

      airfoil.climbPerformance *= climbRate;
      airfoil.divePerformance *= diveRate;
   }
}
