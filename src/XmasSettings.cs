/*
 * Enables holiday content at startup. Awake sets isXmas when the local month is 12 and the day is
 * 24 or 25, unless it is already set in the inspector; it then runs Setup or removes this
 * component. Setup adds the santa enemy to the difficulty enemy set, puts the santa fighter and
 * its weapons at the front of the starting lists, and swaps in team palettes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class XmasSettings : MonoBehaviour
{
    public bool isXmas;

    public Texture2D[] teamPalettes;

    public GameObject santaFighter;
    public GameObject[] santaWeapons;
    public EnemyDescription santaEnemy;
    public EnemySet santaEnemySet;

    void Awake()
    {
        DateTime today = DateTime.Now;
        if (!isXmas)
        {
            isXmas = today.Month == 12 && (today.Day >= 24 && today.Day <= 25);
        }

        if (isXmas)
        {
            Setup();
        }
        else
        {
            // Destroy(this) removes only this component, not its GameObject.
            Destroy(this);
        }
    }
    void Setup()
    {
        Debug.Log("CHRISTMAS TIME!");
        // Assumes a DifficultySettings exists in the scene; the next line dereferences the result
        // without a null check.
        DifficultySettings difficultySettings = FindObjectOfType<DifficultySettings>();
        difficultySettings.enemySet.enemyList.Add(santaEnemy);
        GameSettings gameSettings = GameSettings.Instance;
        // The Contains check stops a second Setup from inserting the fighter and weapons twice;
        // the weapons are inserted only together with the fighter.
        if (!gameSettings.startingAeros.Contains(santaFighter))
        {
            gameSettings.startingAeros.Insert(0, santaFighter);
            gameSettings.startingWeaponPrefabs.InsertRange(0, santaWeapons);
        }
        // Palettes are replaced only when a TeamSettings instance exists.
        if (TeamSettings.Instance != null)
        {
            TeamSettings.Instance.teamPalettes = teamPalettes;
        }
    }
}
