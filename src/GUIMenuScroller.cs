using UnityEngine;
using UnityEngine.UI;

// Scrolls a menu's list so the current item sits in the middle of the maxVisibleItems shown.
public class GUIMenuScroller : MonoBehaviour
{
    public int maxVisibleItems;
    public ScrollRect scroll;

    public void CenterToItem(RectTransform item)
    {
        // The menu passes null when it has no buttons.
        if (item == null || item.parent != scroll.content)
            return;

        int count = 0;
        int index = 0;
        foreach (Transform child in scroll.content)
        {
            if (!child.gameObject.activeSelf)
                continue;
            if (child == item)
                index = count;
            count++;
        }

        if (count <= maxVisibleItems)
            return;

        // 1 is the top, 0 the bottom. With 10 items and 4 shown, item 5 puts item 3.5 at the top
        // of the view: 1 - 3.5 / 6.
        float top = index - (maxVisibleItems - 1) / 2f;
        scroll.verticalNormalizedPosition = 1f - Mathf.Clamp01(top / (count - maxVisibleItems));
    }
}
