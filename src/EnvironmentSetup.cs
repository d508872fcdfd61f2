/*
 * Applies an EnvironmentSettings asset to the scene: fog, ambient and sun colors, plus fresh
 * copies of the sky, water, cloud and ground materials carrying the environment's textures. These
 * copies are destroyed along with this component. Awake applies the serialized settings, and
 * ApplyEnvironment can be called again with others. Tree prefabs and coverage are passed on to the
 * site renderer when one is present.
 */
using UnityEngine;

public class EnvironmentSetup : MonoBehaviour
{
	public EnvironmentSettings settings;

	[Header("Scene Objects")]
	public Light sun;
	public Transform waterRoot;
	public Transform skySphere;
	public CloudSpawner clouds;
	public Overworld overworld;
	public HexGrid hexTerrain;
	public SiteRenderer siteRenderer;

	[Header("Base Materials")]
	public Material waterBaseMaterial;
	public Material skyboxBaseMaterial;
	public Material cloudBaseMaterial;
	public Material groundBaseMaterial;

	private Material skyboxMaterial;
	private Material waterMaterial;
	private Material cloudMaterial;
	private Material groundMaterial;

	private void Awake()
	{
		ApplyEnvironment( settings );
	}

	private void OnDestroy()
	{
		Cleanup();
	}

	private void Cleanup()
	{
		Destroy(skyboxMaterial);
		Destroy(waterMaterial);
		Destroy(cloudMaterial);
		Destroy(groundMaterial);
	}
	
	public void ApplyEnvironment( EnvironmentSettings settings )
	{
		this.settings = settings;

		// Environment variables.
		RenderSettings.fogColor = settings.GetFogColor();
		RenderSettings.ambientLight = settings.GetAmbientColor();
		sun.color = settings.GetSunlightColor();
		// Copying the base material leaves the shared asset unchanged; these copies are why
		// Cleanup destroys the four material fields.
		skyboxMaterial = new Material( skyboxBaseMaterial );
		skyboxMaterial.mainTexture = settings.skyboxTexture;
		skySphere.GetComponent<MeshRenderer>().sharedMaterial = skyboxMaterial;

		// Water.
		waterMaterial = new Material( waterBaseMaterial );
		waterMaterial.mainTexture = settings.waterTexture;
		// Only direct children of waterRoot are retextured, and children without a Renderer are
		// skipped.
		for ( int i = 0; i < waterRoot.childCount; i++ )
		{
			var renderer = waterRoot.GetChild(i).GetComponent<Renderer>();
			if (renderer != null)
			{
				renderer.sharedMaterial = waterMaterial;
			}
		}

		// Clouds.
		cloudMaterial = new Material( cloudBaseMaterial );
		cloudMaterial.SetColor( "_Emission", settings.GetCloudColor() );
		clouds.materialOverride = cloudMaterial;

		// Ground. (only if the overworld or hex grid are available)
		if ( overworld != null || hexTerrain != null )
		{
			groundMaterial = new Material( groundBaseMaterial );
			groundMaterial.mainTexture = settings.groundPalette;
			groundMaterial.name = settings.groundPalette.name;
		}

		if ( overworld != null )
		{
			overworld.chunkMaterial = groundMaterial;
		}
		else
		{
			Debug.LogWarning( "Overworld not found, ground environment settings not setup!" );
		}

		if ( hexTerrain != null )
		{
			hexTerrain.terrainMaterial = groundMaterial;
		}

		if ( siteRenderer != null )
		{
			// ToArray gives the renderer its own array, so later changes to the settings' list do
			// not reach it.
			siteRenderer.treePrefabs = settings.treePrefabs.ToArray();
			siteRenderer.treeCoverage = settings.treeCoverage;
		}
	}
}
