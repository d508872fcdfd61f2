/*
 * Picks the sea or land version of a tower base by the spawner's height, destroys the other, and
 * colors the kept one with the team of the child Destroyable.
 */
using UnityEngine;

public class TowerBaseSpawner : MonoBehaviour
{
    public Transform landBase;

    public Transform seaBase;

    private void Start()
    {
        Destroyable destroyable = base.GetComponentInChildren<Destroyable>();
        int team = destroyable.team;
        // A height of 0.1 or below counts as sea level, so y = 0.05 keeps the sea base.
        if (base.transform.position.y <= 0.1f)
        {
            UnityEngine.Object.Destroy(landBase.gameObject);
            TeamSettings.Instance.SetTeamMaterial(seaBase.gameObject, team);
        }
        else
        {
            UnityEngine.Object.Destroy(seaBase.gameObject);
            TeamSettings.Instance.SetTeamMaterial(landBase.gameObject, team);
        }
    }
}
