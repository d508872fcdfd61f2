/*
 * Serializable mission record. TinyJSON and FullSerializer skip fullPath and the loaded music
 * clip, and the environment comes from site, or is null without one.
 */
using UnityEngine;

[System.Serializable]
public class MissionData
{
	[TinyJSON.Skip][FullSerializer.fsIgnore]
	public string fullPath;

	public const string extension = ".mission.json";
	public string name = "My Cool Mission";
	public string description = "The coollest misson ever!!";
	public string musicFilename;
	[TinyJSON.Skip]
	[FullSerializer.fsIgnore]
	public AudioClip music;
	public SiteData site;

	public EnvironmentSettings GetEnvironment()
	{
		if ( site != null )
		{
			return site.GetEnvironment();
		}

		return null;
	}
}
