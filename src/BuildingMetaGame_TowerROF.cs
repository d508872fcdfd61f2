/*
 * When killed, multiplies the reloadRate of every Weapon under each active AITower by two;
 * repeated kills compound, so 1 becomes 2, then 4.
 */
using UnityEngine;

public class BuildingMetaGame_TowerROF : MonoBehaviour {

    const float reloadRateMultiplier = 2.0f;

    void OnKill()
    {
        AITower[] towers = FindObjectsOfType<AITower>();
        foreach (AITower t in towers)
        {
            Weapon[] weps = t.GetComponentsInChildren<Weapon>();
            foreach (Weapon w in weps)
            {
                w.reloadRate *= reloadRateMultiplier;
            }
        }
    }
}
