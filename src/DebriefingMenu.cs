/*
 * Shows the mission statistics summed over all players' progress, and ends the debriefing on a
 * submit from menu input 0. UpdateGUI runs once, at Start. It adds up air and ground kills and
 * merges each player's kill list into one dictionary. It then splits the entries into three column
 * strings and passes them to the stats template, together with island and campaign text from
 * player 1's progress.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

public class DebriefingMenu : MonoBehaviour
{
    public GUITemplate statsTemplate;

    public int killTypesPerColumn = 6;
    private int playerNumber = 1;

    void Start()
    {
        UpdateGUI();
    }
    
    void Update()
    {
        var menuAction = InputHelper.GetMenuAction(0);

        // This is checked on every frame, so each frame that reads Submit sends OnDebriefingEnd to
        // the Director again.
        if (menuAction == MenuAction.Submit)
            Director.Instance.SendMessage("OnDebriefingEnd");
    }

    void UpdateGUI()
    {
        var progress = GameSettings.GetProgress(playerNumber);
        int missionAirKills = 0;
        int missionGroundKills = 0;
        int missionTotalKills = 0;

        Dictionary<string, int> killList = new Dictionary<string, int>();

        foreach (var p in GameSettings.GetAllPlayersProgress())
        {
            missionAirKills += p.missionAirKills;
            missionGroundKills += p.missionGroundKills;
            missionTotalKills += p.missionAirKills + p.missionGroundKills;

            // When several players killed the same type, their counts are added together. A type
            // not seen yet starts at the count from the player who has it.
            foreach (var entry in p.missionKillList)
            {
                if (killList.ContainsKey(entry.Key))
                {
                    killList[entry.Key] += entry.Value;
                }
                else
                {
                    killList[entry.Key] = entry.Value;
                }
            }
        }

        string killListString = string.Empty;
        string killListString2 = string.Empty;
        string killListString3 = string.Empty;

        // i is the entry's 1-based position in dictionary order. With killTypesPerColumn = 6,
        // entries 1 to 6 go to the first column and 7 to 12 to the second. Entry 13 and every
        // entry after it go to the third column.
        int i = 0;
        foreach (var kv in killList)
        {
            var value = kv.Value;
            var name = kv.Key;
            var killEntry = string.Format("x{0} {1}\n", value.ToString(), name);

            i++;

            if(i <= killTypesPerColumn)
            {
                killListString += killEntry;
            }
            else if (i > killTypesPerColumn && i <= killTypesPerColumn * 2)
            {
                killListString2 += killEntry;
            }
            else
            {
                killListString3 += killEntry;
            }

        }

        // The island line is the localized day_x format filled with the island number, followed by
        // " : " and the island name.
        Hashtable hash =  new Hashtable()
        {
            { "Kills", missionTotalKills.ToString() },
            { "AirKills", missionAirKills.ToString() },
            { "GroundKills", missionGroundKills.ToString() },
            { "IslandNum", string.Format(Localization.Get("day_x"), progress.GetIslandNum().ToString()) + " : " + progress.islandName },
            { "Progress", progress.GetCampaignProgress() },
            { "KillList", killListString },
            { "KillList_2", killListString2 },
            { "KillList_3", killListString3 },
        };

        statsTemplate.OnUpdateGUI(hash);

    }
}
