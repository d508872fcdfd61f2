/*
 * Holds the player's input, display, audio and language settings as one serializable record, saved
 * to and read from GameOptions.sav through the BaseData file helpers. LazyLoad reads the file and
 * passes the result to its callback before it returns.
 */
using System;

[System.Serializable]
public class GameOptions : SerializedData.BaseData {
	const string defaultFilename = "GameOptions.sav";

	public const int minResolutionWidth = 640;
	public const int minResolutionHeight = 480;
	
	public bool autoTarget = true;
	
	public bool invertX;
	public bool invertY;
	
	public bool invertXLook;
	public bool invertYLook;

	public double mouseSensitivity = 0.2f;
	public double lookSensitivity = 0.2f;
	public double deadzone = 0.2;
	public bool lockMouse = true;
	public bool flightAssist;

	public bool sixAxis;
	public bool sixAxisLeftHanded;
	public bool swapRollYaw;
	public bool requireLockOn;

	public int cameraFov;
	
	// M O D E S

	public bool xInput;
	
	public bool vSync;
	public bool mods = true;
	public bool fullscreen;

	public int resolutionWidth;
	public int resolutionHeight;
	
	public bool lowGraphics;

	public double musicVolume = 0.8;
	public double sfxVolume = 1f;

	public string language;

	public bool cockpitDodge;
	public bool reduceCameraMotion;
	public bool verticalSplit = true;

	public bool bombCamera = true;
	public bool gunCamera = true;

	public bool devMode;

	public string hudColorHTML;

	public bool disableNavMeshGeneration;
	public bool disableModBinFiles;
	public bool twoButtonDodge;
	public bool disableXInput;
	public bool multiDisplay;

	public readonly int version = 133;

	public bool Save() {
		return SaveToFile(defaultFilename, null);
	}
	
	public static T Load<T>() {
		return SerializedData.BaseData.LoadFromFile<T>(defaultFilename);
	}

	public static void LazyLoad(Action<GameOptions> onLoaded) {
		onLoaded(Load<GameOptions>());
	}

	/// <summary>
	/// A volume of zero or below counts as music off.
	/// </summary>
	public bool IsMusicEnabled() {
		return musicVolume > 0;
	}

	/// <summary>
	/// Stores the code only when Localization accepts it, so on failure language keeps its previous
	/// value.
	/// </summary>
	public bool SetLanguage(string code) {
		bool work = Localization.SetLanguage(code);
		if (work) {
			language = code;
		}
		return work;
	}
}
