using UnityEngine;

/// <summary>
/// Destroys its object once it has existed for time seconds. The time is checked every frame, so
/// it can still be changed after the object is spawned (Weapon.SetTimer does).
/// </summary>
public class DestroyTimer : MonoBehaviour
{
    public float time;

    float age;

    void Update()
    {
        age += Time.deltaTime;
        if (age >= time)
        {
            Destroy(gameObject);
        }
    }
}
