/*
 * A ScriptableObject whose Awake stores the instance as the static Instance, so the last one to
 * wake is the one returned. It holds the input icon settings for each controller type.
 */
using UnityEngine;
using UnityEngine.UI;

public class GUISettings : ScriptableObject
{
		// Singleton
		private static GUISettings singleton;
		
		// Public fields
		public InputIconSetting[] inputIconSettings;

		public GUISettings() {

		}

		public void Awake()
		{
				singleton = this;
				Init();
		}

		public static GUISettings Instance {
				get { return singleton; }
		}


		public void Init() {

		}
}

/// <summary>
/// Pairs a controller type with its icon image. It is serializable so the array can be edited as
/// part of the settings asset.
/// </summary>
[System.Serializable]
public class InputIconSetting
{
		public InputIconControllerType type;
		public Image iconImage;
}
