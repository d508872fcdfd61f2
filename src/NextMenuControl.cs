/*
 * Holds the neighbouring control in each direction for menu navigation; any action other than the
 * four directions, or an unassigned side, yields null.
 */
using UnityEngine;

public class NextMenuControl : MonoBehaviour
{
    public Transform up;
    public Transform down;
    public Transform left;
    public Transform right;

    public Transform GetNextControl(MenuAction action)
    {
        if (action == MenuAction.Up)
            return up;
        if (action == MenuAction.Down)
            return down;
        if (action == MenuAction.Left)
            return left;
        if (action == MenuAction.Right)
            return right;
        return null;
    }
}
