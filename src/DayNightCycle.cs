/*
 * Runs a 24-hour game clock and lights the scene from it. Start restores the clock from
 * PlayerPrefs, fixes dawn and sunset, and lights the scene once. Update then advances the clock
 * each frame unless automaticallyTick is off, in which case callers may drive OnTick themselves.
 * The gameTime setter keeps seconds since midnight in step with the clock, and updateSun maps that
 * value to sun angle, intensity and color, and then to skybox, fog and ambient light.
 */
using UnityEngine;
using TinyJSON;
using System;

public class DayNightCycle : MonoBehaviour
{
	public bool automaticallyTick = true;
	public int gameSecondsPerRealSecond = 60;
	private DateTime _gameTime;
	public DateTime gameTime 
	{
		get { return _gameTime; }
		set 
		{ 
			_gameTime = value;
			// Milliseconds are dropped, so seconds holds whole values from 0 to 86399.
			seconds = gameTime.Hour * 60 * 60; 
			seconds += gameTime.Minute * 60;
			seconds += gameTime.Second;
		}
	}

	public long startTicks;
	public Light sunlight;

	public float lengthOfDay = 0.5f;
	
	public float max_sunlight = 0.6f;
	public float max_moonlight = 0.2f;
	private float seconds;
	private float seconds_in_day = 60 * 60 * 24; // 60 seconds, 60 minutes, 24 hours
	private float day_percent = 0;
	private float half_day_length_percent;
	private float seconds_of_sunlight;
	private float seconds_of_night;

	private float dawn;
	private float sunset;
	private float intended_sun_angle;
	
	public Color[] sunlightColors;
	public Color[] moonlightColors;

	public Color dayAmbient = new Color( 0.4f, 0.4f, 0.4f, 255 );
	public Color nightAmbient = new Color( 0.2f, 0.2f, 0.2f, 255 );

	public Color dayFog;
	public Color nightFog;

	public bool modifySkybox = true;

	void Start()
	{
		if( enabled )
		{
			// The stored string is parsed as DateTime ticks, and long.Parse throws on a malformed
			// value. The default falls within the first second after midnight.
			string startTicksString = PlayerPrefs.GetString( "currentTime", "1000" );
			gameTime = new DateTime( long.Parse( startTicksString ) );

			SetDayLength( lengthOfDay );

			// Init sun, etc
			OnTick( 0 );
		}
	}

	void Update()
	{
		if ( automaticallyTick )
		{
			OnTick( Time.deltaTime );
		}
	}

	public void OnTick( float deltaTime )
	{
		gameTime = gameTime.AddSeconds( deltaTime * gameSecondsPerRealSecond );
		if ( seconds >= seconds_in_day )
		{
			seconds -= seconds_in_day;
		}

		updateSun();
	}

	void SetDayLength( float length )
	{
		lengthOfDay = length;
		half_day_length_percent = lengthOfDay / 2;
		seconds_of_sunlight = seconds_in_day * lengthOfDay;
		seconds_of_night = seconds_in_day * ( 1 - lengthOfDay );

		// With lengthOfDay 0.5, dawn is 21600 s (06:00), sunset is 64800 s (18:00), and sunlight
		// lasts 43200 s.
		dawn = seconds_in_day * ( 0.5f - half_day_length_percent );
		sunset = seconds_in_day * ( 0.5f + half_day_length_percent );
	}

	void updateSun()
	{
		/// Update sun position

		float lightIntensity = 0;
		Color lightColor = Color.black;
		day_percent = 0;
		intended_sun_angle = 0;

		// Check to see if it's daytime
		if ( seconds > dawn && seconds < sunset )
		{
			float seconds_since_dawn = seconds - dawn;
			day_percent = seconds_since_dawn / seconds_of_sunlight;

			intended_sun_angle = Mathf.Lerp( 0, 180, day_percent );

			// fade lightIntensity based on day percent... kind of
			float lightFade = ( day_percent * 4 );
			if ( day_percent > 0.5f )
			{
				lightFade = ( 1 - day_percent ) * 4;
			}
			lightIntensity = Mathf.Lerp( 0, max_sunlight, Mathf.Min( lightFade, 1 ) );

			// update light position and color
			if ( sunlightColors.Length > 1 )
			{
				// Daylight is split into Length-1 equal segments. With three colors and 43200 s of
				// light, each segment spans 21600 s, so 32400 s after dawn picks index 1, blended
				// halfway toward index 2.
				float colorlightPercent = seconds_of_sunlight / ( sunlightColors.Length - 1 );
				int lerpIndex = ( int )Mathf.Floor( seconds_since_dawn / colorlightPercent );
				float lerp = ( seconds_since_dawn - ( lerpIndex * colorlightPercent ) ) / colorlightPercent;

				lightColor = Color.Lerp( sunlightColors[ lerpIndex ], sunlightColors[ lerpIndex + 1 ], lerp );
			}
			else if ( sunlightColors.Length == 1 )
			{
				lightColor = sunlightColors[ 0 ];
			}
		}

		sunlight.transform.eulerAngles = new Vector3( intended_sun_angle, 45, 0 );
		sunlight.intensity = lightIntensity;
		sunlight.color = lightColor;


		/// Update Skybox

		Color startColor = new Color( 0, 0, 0, 0 );
		Color endColor = Color.white;

		if ( modifySkybox )
		{
			RenderSettings.skybox.SetColor( "_Tint", Color.Lerp( startColor, endColor, lightIntensity ) );
			RenderSettings.skybox.SetColor( "_Color", Color.Lerp( startColor, endColor, lightIntensity ) );
		}

		// Update Fog

		RenderSettings.fogColor = Color.Lerp( nightFog, dayFog, lightIntensity + 0.2f );

		// Update Ambient
		RenderSettings.ambientLight = Color.Lerp( nightAmbient, dayAmbient, lightIntensity + 0.2f );
	}
}
