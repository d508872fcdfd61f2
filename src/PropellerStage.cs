using UnityEngine;

// One look of a propeller; Propeller shows the last stage whose beginThrottle is reached.
[System.Serializable]
public class PropellerStage
{
    public Transform propMesh;
    public float beginThrottle;
    public float minSpin;
    public float maxSpin;
    public float speed;
}
