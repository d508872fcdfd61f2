/*
 * AeroData holds four flight stats: max thrust, throttle speed, yaw/pitch/roll rates and hit
 * points. Two AeroData values can be added together. AeroUpgrader keeps one AeroData per upgrade
 * level and, through its Upgrader base, sums or applies the levels between two levels to its
 * Fighter. Upgrades are allowed only when a Director exists and reports this object as the player.
 */
using System.Collections.Generic;
using UnityEngine;
using SkyRogueModTool;
using System.Text;
using SkyRogue;

[System.Serializable]
public class AeroData : UpgradeData
{
   public float maxThrust;
   public float throttleChangeSpeed;
   public Vector3 yprSpeed;
   public int hitPoints;

   public AeroData()
   {

   }

   /// <summary>
   /// Snapshots the fighter's current values rather than an upgrade delta.
   /// </summary>
   public AeroData(Fighter fighter) 
   {
      var airfoil = fighter.GetComponent<Airfoil>();
      maxThrust = airfoil.maxThrust;

      throttleChangeSpeed = airfoil.throttleChangeSpeed;
      yprSpeed = airfoil.yprSpeed;

      var destroyable = fighter.GetComponent<Destroyable>();
      hitPoints = destroyable.hitPoints;
   }

   public static implicit operator AeroData(CustomAeroData m)
   {
      return new AeroData { maxThrust = m.maxThrust, throttleChangeSpeed = m.throttleChangeSpeed, yprSpeed = m.yprSpeed, hitPoints = m.hitPoints };
   }

   /// <summary>
   /// A null operand returns the other instance itself, so a sum can start from null. Otherwise
   /// each field is added separately.
   /// </summary>
   public static AeroData operator +(AeroData w1, AeroData w2)
   {
      if (w1 == null)
         return w2;

      if (w2 == null)
         return w1;

      return new AeroData { maxThrust = w1.maxThrust + w2.maxThrust, throttleChangeSpeed = w1.throttleChangeSpeed + w2.throttleChangeSpeed, yprSpeed = w1.yprSpeed + w2.yprSpeed, hitPoints = w1.hitPoints + w2.hitPoints };
   }

   /// <summary>
   /// Treats upgradeData as a delta on top of baseData and writes old-versus-new lines for hit
   /// points, thrust, the x component of yprSpeed only, and throttle speed. baseData must be
   /// AeroData, or the field reads after the cast fail.
   /// </summary>
   public override string GetUpgradeStats(UpgradeData baseData, UpgradeData upgradeData)
   {
      AeroData newAero = baseData as AeroData;
      AeroData newUpgrade = upgradeData as AeroData;

      AeroData newStats = newAero + newUpgrade;

      StringBuilder sb = new StringBuilder();

      AddUpgradeStat(sb, newAero.hitPoints, newStats.hitPoints);
      AddUpgradeStat(sb, newAero.maxThrust, newStats.maxThrust);
      AddUpgradeStat(sb, newAero.yprSpeed.x, newStats.yprSpeed.x);
      AddUpgradeStat(sb, newAero.throttleChangeSpeed, newStats.throttleChangeSpeed);
      
      return sb.ToString();
   }
}

[RequireComponent(typeof(Fighter))]
public class AeroUpgrader : Upgrader
{
   [EnumList(typeof(UpgradeLevels))] public List<AeroData> aeroUpgradeStats;

   private Fighter _host;
   /// <summary>
   /// The Fighter is looked up once and cached.
   /// </summary>
   private Fighter host
   {
      get
      {
         if (_host == null)
         {
            _host = GetComponent<Fighter>();
         }

         return _host;
      }
   }

   protected override bool CanUpgrade()
   {
      if(Director.Instance != null)
      {
         return Director.Instance.IsPlayer(this.gameObject);
      }


      return false;
   }

   public override int GetTotalUpgradeLevels()
   {
      return aeroUpgradeStats.Count;
   }

   protected override UpgradeData GetUpgradeAt(int index)
   {
      return aeroUpgradeStats[index];
   }

   public override UpgradeData GetUpgradeData(int oldLevel, int newLevel)
   {
      // The sum starts from a zeroed AeroData, so the result is purely the levels' deltas; for
      // example, two levels of +10 hit points give +20. Entries that are not AeroData cast to null
      // and are skipped by the + operator.
      AeroData aeroData = new AeroData();
      List<UpgradeData> datas = GetUpgrades(oldLevel, newLevel);
      for (int i = 0; i < datas.Count; i++)
      {
         aeroData += (datas[i] as AeroData);
      }
      return aeroData;
   }

   protected override void ApplyUpgrades(List<UpgradeData> datas)
   {
      for(int i = 0; i < datas.Count; i++)
      {
         // Each level's data is applied separately, in list order.
         host.ApplyUpgrade(datas[i] as AeroData);
      }
   }
}
