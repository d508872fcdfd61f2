using UnityEngine;

/// <summary>
/// A data-only component for mod aircraft: the mod loader turns it into an Airfoil by copying the
/// fields of the same name. New ones start with Airfoil's defaults.
/// </summary>
public class CustomAirfoil : MonoBehaviour
{
    [Header("Primary Stats")]
    public float maxThrust = 1000f;
    public float throttleChangeSpeed = 0.5f;
    public float maxSpeed = 100f;
    public float stallAirspeed = 10f;

    [Header("Secondary Stats")]
    public float bankSpeed = 1f;
    public float wingArea = 15f;
    public float baseDrag = 1f;
    public float climbPerformance = 3f;
    public float divePerformance = 1.5f;
    public float dragCoefficient = 0.05f;
    public float ceiling = 1000f;
    public Vector3 yprSpeed = Vector3.one;
    public float throttleYprScalar = 0.5f;

    [Header("Animated flight surfaces")]
    public float rudderMaxAngle = 30f;
    public float elevonMaxAngle = 45f;

    [Header("Audiovisual Objects")]
    public Transform afterburnerTrail;
    public Transform[] afterburnerTrails;
    public Transform airbrake;
    public Transform airbrakeHinge;
    public AudioSource engineAudio;
    public AudioSource engineAudioHigh;
    public Transform[] rudders;
    public Transform[] leftElevons;
    public Transform[] rightElevons;
}
