/*
 * Runs a two-category encyclopedia menu of enemies and techs, filled from the player's permanent
 * data and game settings. Start hooks the chooser's selection event, fills the chooser with enemy
 * prefabs and shows the first one. Update reads menu input to leave the menu or to switch
 * category, which rebuilds the chooser. Each shown entry fills the text template, then shows or
 * hides the reward and item panels based on components found on the prefab.
 */
using UnityEngine;
using StringTable = System.Collections.Hashtable;

public class AeropediaMenu : MonoBehaviour
{
    public CampaignMenu campaignMenu;

    public GUITemplate entryTemplate;
    public GUITemplate rewardsTemplate;
    public GUITemplate enemyTemplate; //used for modding specs, etc.
    public GUITemplate itemTemplate; //used for Aeropedia items

    public Chooser aeropediaChooser;
    
    //Skinning / layout info
    public RectTransform descriptionRoot;

    Chooser currentChooser;

    /// <summary>
    /// Matches the enemy list that Start builds; Up returns to enemies and Down switches to techs.
    /// </summary>
    AeropediaType currentType = AeropediaType.Enemies;

    /// <summary>
    /// Read from the player's permanent data on every access, so each rebuild sees the current
    /// entries.
    /// </summary>
    Aeropedia aeropedia
    {
        get { return GameSettings.Instance.PlayerPermanentData.aeropedia; }
    }

    // Use this for initialization
    void Start()
    {
        //fix down, left, and up buttons for English only version 7/21/15
        if (Localization.currentLanguage != "en")
            descriptionRoot.gameObject.SetActive(false);

        currentChooser = aeropediaChooser;

        // Hooked before the first rebuild, so later selections refresh the panels through
        // OnChoiceSelected.
        aeropediaChooser.onChoiceSelected += OnChoiceSelected;
        UpdateChooser();
        GameObject prefab = aeropediaChooser.choicePrefabs[0];
        AeropediaEntryData entry = aeropedia.entries[prefab.name];
        UpdateCurrentEntry(prefab, entry);
    }

    void Update()
    {
        // The else-if chain handles one action per frame, checking Cancel first.
        MenuAction action = InputHelper.GetMenuAction(0);
        
        if (action == MenuAction.Cancel)
            campaignMenu.OnAeropediaEnd();

        else if (action == MenuAction.Up && currentType != AeropediaType.Enemies)
        {
            // The category check skips the rebuild when that category is already showing.
            currentType = AeropediaType.Enemies;
            UpdateChooser();
        }
        else if (action == MenuAction.Down && currentType != AeropediaType.Techs)
        {
            currentType = AeropediaType.Techs;
            UpdateChooser();
        }
    }

    void OnChoiceSelected(int index, GameObject prefab)
    {
        AeropediaEntryData entry = null;
        // Kill stats need an enemy with a recorded entry; in the tech list the entry stays null,
        // so the enemy panel is hidden.
        if (currentType == AeropediaType.Enemies && aeropedia.entries.ContainsKey(prefab.name))
            entry = aeropedia.entries[prefab.name];

        UpdateCurrentEntry(prefab, entry);
    }

    void UpdateChooser()
    {
        if (currentType == AeropediaType.Techs)
        {
            UpdateTechChooser();
            return;
        }

        // Keys are copied so they can be indexed; keys without an aeropedia prefab are skipped, so
        // the chooser can list fewer items than there are entries.
        var keys = new System.Collections.Generic.List<string>(aeropedia.entries.Keys);
        var prefabs = new System.Collections.Generic.List<GameObject>();

        for (int i = 0; i < keys.Count; i++)
        {
            GameObject prefab = Aeropedia.GetAeropediaPrefab(keys[i]);
            if (prefab != null)
                prefabs.Add(prefab);

        }

        aeropediaChooser.choicePrefabs = prefabs;
        aeropediaChooser.SetupVisuals();
        // Every rebuild resets the selection to the first item and gives the chooser focus.
        aeropediaChooser.SelectChoice(0);
        aeropediaChooser.OnGUIFocus();
    }

    void UpdateTechChooser()
    {
        //use the starters and the unlocked techs
        var prefabs = new System.Collections.Generic.List<GameObject>();
        // Order is starting aircraft, then starting weapons, then unlocked techs. Techs are looked
        // up by prefab name and dropped when no aeropedia prefab exists.
        foreach (var go in GameSettings.Instance.startingAeros)
            prefabs.Add(go);
        foreach (var go in GameSettings.Instance.startingWeaponPrefabs)
            prefabs.Add(go);

        var techs = GameSettings.Instance.PlayerPermanentData.GetTechs();
        for (int i = 0; i < techs.Count; i++)
        {
            string name = techs[i].prefab.name;
            GameObject prefab = Aeropedia.GetAeropediaPrefab(name);
            if (prefab != null)
                prefabs.Add(prefab);
        }

        aeropediaChooser.choicePrefabs = prefabs;
        aeropediaChooser.SetupVisuals();
        aeropediaChooser.SelectChoice(0);
        aeropediaChooser.OnGUIFocus();
    }

    void UpdateCurrentEntry(GameObject prefab, AeropediaEntryData entry)
    {
        // Fills Name and Description always, and fills Kills and KilledBy only when an entry
        // exists.
        var data = new StringTable();

        if (entry != null)
        {
            enemyTemplate.gameObject.SetActive(true);
            data["Kills"] = entry.kills.ToString();
            data["KilledBy"] = entry.killedBy.ToString();
        }
        else
        {
            enemyTemplate.gameObject.SetActive(false);
        }

        Description desc = PrefabUtils.GetDescription(prefab);
        if (desc != null)
        {
            data["Name"] = desc.combinedName;
            data["Description"] = desc.description;
        }
        else
        {
            // Placeholder text used when the prefab carries no Description.
            data["Name"] = "???";
            data["Description"] = "- NO DATA AVAILABLE -";
        }

        entryTemplate.OnUpdateGUI(data);

        UpdateRewards(prefab);
        UpdateItem(prefab);
    }

    void UpdateRewards(GameObject prefab)
    {
        // Checks the root object first, then its children.
        KillReward reward = prefab.GetComponent<KillReward>();
        if (reward == null)
            reward = prefab.GetComponentInChildren<KillReward>();

        if (reward != null)
        {
            rewardsTemplate.gameObject.SetActive(true);
            StringTable rewardData = new StringTable()
            { { "cash", reward.cash.ToString() }, { "tech", reward.techPoints.ToString() } };
            rewardsTemplate.OnUpdateGUI(rewardData);
        }
        else
        {
            rewardsTemplate.gameObject.SetActive(false);
        }
    }

    void UpdateItem(GameObject prefab)
    {
        var item = prefab.GetComponent<AircraftItem>();

        if (item != null)
        {
            itemTemplate.gameObject.SetActive(true);

            // With a Weapon the text is item stats, newline, weapon stats, newline, guidance
            // stats; without one it is item stats plus a trailing newline.
            var text = item.GetStats() + "\n";

            var weapon = prefab.GetComponent<Weapon>();
            if (weapon != null)
            {
                text += weapon.GetStats() + "\n" + weapon.GetGuidanceStats();
            }

            // All the stats go into the single ItemText field.
            itemTemplate.OnUpdateGUI("ItemText", text);
        }
        else
        {
            itemTemplate.gameObject.SetActive(false);
        }
    }
}
