/*
 * Game-wide delta time that reads zero while isPaused is set.
 */
using UnityEngine;

public class GameTime
{
    public static bool isPaused = false;

    public static float deltaTime
    {
        get
        {
            return isPaused ? 0.0f : Time.deltaTime;
        }
    }

   
}
