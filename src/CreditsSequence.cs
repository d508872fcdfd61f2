/*
 * Runs the credits scene. Start spawns each player's loadout aircraft at a fighterGraphics spot,
 * with full throttle, a forward push and all audio sources removed. Each aircraft gets its skin or
 * team material, the camera follows player one, and the scroller's root is turned on. FixedUpdate
 * locks the other aircraft to player one's rotation, z position and velocity. Update cross-fades
 * sky, water, sun, fog and ambient light between consecutive environments every blendTime seconds.
 * It ends the credits when the music clip's length has passed or submit is pressed; a second
 * submit while the stats show quits.
 */
using UnityEngine;
using Rewired;
using UnityEngine.UI;
using DG.Tweening;

public class CreditsSequence : MonoBehaviour
{

	public Text creditsText;
	public CreditsScroller creditsScroller;

	public EnvironmentSetup environmentSetup;
	public Material skyMaterial;
	public Material waterMaterial;
	public EnvironmentSettings[] environments;

	public FlightCamera cameraHolder;
	public Transform[] fighterGraphics;
	public Transform endgameStats;

	/// <summary>
	/// nextEnvironmentIndex stays one step ahead of the current index, both wrapping to 0 at the
	/// end of environments.
	/// </summary>
	int currentEnvironmentIndex = 0;
	int nextEnvironmentIndex = 1;

	float blend = 0;
	public float blendTime = 10;

	AudioSource audio;

	Airfoil[] players;

	Rewired.Player input;
	float creditsEndTime;

	void Start()
	{
		creditsScroller.OnCreditsOver += this.FinishCredits;
		input = ReInput.players.GetPlayer(0);

		audio = Jukebox.Instance.GetComponent<AudioSource>();
		// The end time is the full clip length counted from this Start.
		creditsEndTime = Time.time + audio.clip.length;

		// Forces two players whenever running in the editor, or when no count has been set.
		if (GameSettings.playerCount <= 0 || Application.isEditor)
		{
			GameSettings.playerCount = 2;
		}

		Transform cameraPuppetTransform = null;

		players = new Airfoil[GameSettings.playerCount];
		// Spawn spots past playerCount are hidden instead of receiving an aircraft.
		for (int i = 0; i < fighterGraphics.Length; i++)
		{
			if (i < GameSettings.playerCount)
			{
				Airfoil airfoil;

				PlayerOptions options = GameSettings.Instance.PlayerSettingsDatas[i];
				var loadout = options.GetCurrentLoadout();

				var fighterGraphic = fighterGraphics[i];
				var player = GameObject.Instantiate(loadout.aeroPrefab, fighterGraphic.position, fighterGraphic.rotation);

				airfoil = player.GetComponent<Airfoil>();
				players[i] = airfoil;

				airfoil.throttle = 1f;
				player.GetComponent<Rigidbody>().AddForce(0, 0, 9000);

				// Strips every AudioSource from the spawned aircraft.
				foreach (AudioSource audio in player.GetComponentsInChildren<AudioSource>())
				{
					Destroy(audio);
				}

				var destroyable = player.GetComponent<Destroyable>();
				destroyable.dontUseTeamMaterial = true;

				// A non-null prefab in slot 5 of the loadout is applied as a skin; otherwise team
				// material 1 is used.
				var skinPrefab = loadout.slotPrefabs[5];

				if (skinPrefab != null)
				{
					TeamSettings.Instance.SetSkin(player, skinPrefab);
				}
				else
				{
					TeamSettings.Instance.SetTeamMaterial(player.gameObject, 1);
				}

				if (i == 0)
				{
					cameraPuppetTransform = player.transform;
				}

			}
			else
			{
				fighterGraphics[i].gameObject.SetActive(false);
			}
		}

		cameraHolder.SetPuppet(cameraPuppetTransform);

		creditsScroller.transform.root.gameObject.SetActive(true);
		
	}

	void FixedUpdate()
	{
		var playerOne = players[0];
		var velocity = playerOne.GetComponent<Rigidbody>().velocity;

		for (int i = 1; i < players.Length; i++)
		{
			var p = players[i];

			// synchronize them so they're doing the same loop
			p.transform.rotation = playerOne.transform.rotation;

			// Each follower keeps its own x and y offset but matches player one's z, so the group
			// stays side by side.
			var newPos = p.transform.position;
			newPos.z = playerOne.transform.position.z;
			p.transform.position = newPos;
			p.GetComponent<Rigidbody>().velocity = velocity;
		}
	}

	void Update()
	{
		// The blend is applied before it advances, so each frame shows the previous frame's value;
		// with blendTime 10 one cross-fade takes 10 seconds.
		UpdateBlend();
		blend += Time.deltaTime * (1 / blendTime);

		UpdateInput();

		// This runs again on every frame after the end time, which is harmless because
		// FinishCredits only sets states.
		if (Time.time > creditsEndTime)
		{
			FinishCredits();
		}
	}

	/// <summary>
	/// The first submit skips to the stats; a submit while the stats are showing quits.
	/// </summary>
	void UpdateInput()
	{
		if (input.GetButtonDown("UISubmit"))
		{
			if (endgameStats.gameObject.activeSelf)
			{
				Quit();
			}
			else
			{
				FinishCredits();
			}
		}
	}

	void FinishCredits()
	{
		creditsScroller.enabled = false;
		creditsText.gameObject.SetActive(false);
		endgameStats.gameObject.SetActive(true);
	}

	void Quit()
	{
		// Player progress for the current game mode is reset before returning to level 0.
		GameSettings.ResetAllPlayerProgressInCurrentGameMode();
		GameLevel.LoadLevel(0);
	}

	void UpdateBlend()
	{
		// At blend 1 the view shows the next environment, so resetting to 0 and shifting both
		// indices gives no visible jump.
		if (blend >= 1)
		{
			blend = 0;
			currentEnvironmentIndex++;
			nextEnvironmentIndex++;
			if (nextEnvironmentIndex >= environments.Length)
			{
				nextEnvironmentIndex = 0;
			}
			if (currentEnvironmentIndex >= environments.Length)
			{
				currentEnvironmentIndex = 0;
			}
		}

		var currentEnvironment = environments[currentEnvironmentIndex];
		var nextEnvironment = environments[nextEnvironmentIndex];

		// Both materials' shaders are driven through _MainTex, _Texture2 and _Blend.
		skyMaterial.SetTexture("_MainTex", currentEnvironment.skyboxTexture);
		skyMaterial.SetTexture("_Texture2", nextEnvironment.skyboxTexture);
		skyMaterial.SetFloat("_Blend", blend);

		waterMaterial.SetTexture("_MainTex", currentEnvironment.waterTexture);
		waterMaterial.SetTexture("_Texture2", nextEnvironment.waterTexture);
		waterMaterial.SetFloat("_Blend", blend);

		environmentSetup.sun.color = Color.Lerp(currentEnvironment.GetSunlightColor(), nextEnvironment.GetSunlightColor(), blend);
		RenderSettings.fogColor = Color.Lerp(currentEnvironment.GetFogColor(), nextEnvironment.GetFogColor(), blend);
		RenderSettings.ambientLight = Color.Lerp(currentEnvironment.GetAmbientColor(), nextEnvironment.GetAmbientColor(), blend);
	}
}
