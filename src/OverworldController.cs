/*
 * Runs the overworld scene for one human player. Start fades in from black and sets the day-night
 * cycle to tick zero, and Update advances game time only while that player moves. OnSaveGame
 * writes position and time to the character file and records the file, biome and time in
 * PlayerPrefs. LoadLevel fades to black and switches scenes a second later.
 */
using UnityEngine;
using Calnolor.Data;

public class OverworldController : MonoBehaviour {
  public Overworld overworld;
  public int humanPlayer = 1;
  public string characterFile = null;
  public bool newCharacter = false;
  public Transform currentSite;
	public Transform siteGUI;
	public Transform overworldGUI;
  public DayNightCycle dayNight;
  public Calnolor.Data.CharacterData data = null;
  string loadLevelName = string.Empty;
  
  void Start () {
    var fade = Resources.Load("Effects/effect_fullscreenfade_fromblack") as GameObject;
    Instantiate(fade,Vector3.zero,Quaternion.identity);
    dayNight.OnTick(0f);
  }
  
  void Update () {
    // Axis names carry the player number, so humanPlayer 1 reads Horizontal_1 and Vertical_1; time
    // then runs at twice real speed while either axis is nonzero.
    if(Input.GetAxis("Horizontal_"+humanPlayer) != 0 || Input.GetAxis("Vertical_"+humanPlayer) != 0){
      dayNight.OnTick(Time.deltaTime*2);
    }
  }
  
  public bool OnSaveGame() {
    // With no path set, the name comes from the character, e.g. name hero gives
    // ../Save/character_hero.json; data must be set before saving.
    if(string.IsNullOrEmpty(characterFile)) characterFile = string.Format("../Save/character_{0}.json",data.name);
    
    // Only x and z are kept, rounded to ints, and the biome lookup below uses them as grid
    // coordinates.
    data.worldPosition = SerializedData.BaseData.StoreFakeVector2(transform.position);
    data.time = dayNight.gameTime.Ticks;
    
    data.SaveToFile(characterFile);
    
    PlayerPrefs.SetString("characterFile",characterFile);
    var biome = overworld.GetBiomeAt(data.worldPosition[0],data.worldPosition[1]);
    PlayerPrefs.SetString("currentBiomeName",biome);
		PlayerPrefs.SetString("currentTime",dayNight.gameTime.Ticks.ToString());
    return true;
  }
  
  void LoadLevel (string levelName) {
    // Stored here because the level is loaded by Invoke, which cannot pass it an argument.
    loadLevelName = levelName;
    var fade = Resources.Load("Effects/effect_fullscreenfade_black") as GameObject;
    Instantiate(fade,Vector3.zero,Quaternion.identity);
	  Invoke("doLoadLevel",1f);
	}
	void doLoadLevel () {
		Application.LoadLevel(loadLevelName);
	}

}
