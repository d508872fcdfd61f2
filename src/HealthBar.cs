/*
 * Shows a sprite for the fraction of hit points left on the parent's Destroyable, and hides it at
 * full health or when there is no Destroyable. Update does nothing until currentHitPoints changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
{
    public Image image;
    public Destroyable destroyable;
    public Sprite[] barTextures;

    int oldHitPoints = 0;

    void Start()
    {
        if (destroyable == null)
        {
            destroyable = transform.parent.GetComponent<Destroyable>();
        }
    }

    void Update()
    {
        if (destroyable != null)
        {
            if (destroyable.currentHitPoints == oldHitPoints)
            {
                return;
            }
            oldHitPoints = destroyable.currentHitPoints;

            float health = (float)destroyable.currentHitPoints / destroyable.hitPoints;
            if (health >= 1)
            {
                image.enabled = false;
            }
            else
            {
                image.enabled = true;
                // With 4 sprites and health 0.6, the index is floor(2.4) = 2. Health below 1 keeps
                // the index under the array length.
                int barIndex = Mathf.FloorToInt(barTextures.Length * health);
                image.sprite = barTextures[barIndex];
            }
        }
        else
        {
            image.enabled = false;
        }
    }
}
