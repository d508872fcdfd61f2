using UnityEngine;

/// <summary>
/// Holds a reference to the Airfoil and does nothing each frame.
/// </summary>
[RequireComponent(typeof(Airfoil))]
public class AirfoilFX : MonoBehaviour
{

    Airfoil airfoil;
    void Awake()
    {
        airfoil = GetComponent<Airfoil>();
    }

    // Update is called once per frame
    void Update()
    {

    }
}
