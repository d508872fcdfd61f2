/*
 * Shows a spinning propeller whose look follows the throttle of the Airfoil on the same object or
 * a parent. On each physics step, FixedUpdate reads the throttle and SetThrottle picks which stage
 * mesh is shown. The current stage mesh is then rotated about its local Z axis. At zero throttle,
 * or without an Airfoil, the static mesh is shown instead.
 */
using UnityEngine;

public class Propeller : MonoBehaviour
{
    [Tooltip("CAN BE 'NONE'. This is the model which will be shown when the engine is turned off, such as on the carrier menu.")]
    public Transform staticPropMesh;

    [Tooltip("A propeller can change its visualization based on the aircraft's current throttle. This lets you transition from a solid prop to a transparent blur effect. If you want to keep things simple, just define a single prop stage.")]
    public PropellerStage[] stages;
    /// <summary>
    /// Index into stages of the mesh currently shown.
    /// </summary>
    int currentPropStage = 0;
    float currentThrottle;

    Airfoil airfoil;

	// Use this for initialization
	void Start () 
    {
        airfoil = GetComponent<Airfoil>();
        if (airfoil == null)
        {
            airfoil = GetComponentInParent<Airfoil>();
        }
        if (airfoil == null)
        {
            EnableStaticProp();
            // Disabling the component stops FixedUpdate and leaves the static mesh in place.
            this.enabled = false;
        }
        if (stages.Length <= 0)
        {
            Debug.LogError("Propeller: need at least one prop stage to work. Disabling.");
            this.enabled = false;
        }
	}
	
    void FixedUpdate()
    {
        if (airfoil == null)
        {
            EnableStaticProp();
            return;
        }

        SetThrottle(airfoil.throttle);

        //spin prop right
        PropellerStage stage = stages[currentPropStage];
        // Mathf.Lerp clamps its factor to 0..1. Any throttle at or below 0.5 spins at minSpin, and
        // a throttle of 1 gives the midpoint of minSpin and maxSpin.
        float realSpin = Mathf.Lerp(stage.minSpin, stage.maxSpin, (currentThrottle-0.5f));
        stage.propMesh.Rotate(0, 0, Time.fixedDeltaTime*stage.speed*realSpin);
    }

    public void SetThrottle(float throttle)
    {
        currentThrottle = throttle;

        if (Mathf.Approximately(currentThrottle, 0))
        {
            EnableStaticProp();
        }
        else
        {
            // If the static mesh is also the current stage mesh, it is left for the stage logic to
            // show.
            if (staticPropMesh != null && staticPropMesh != stages[currentPropStage].propMesh)
                staticPropMesh.gameObject.SetActive(false);

            //determine which prop stage we gotsta be in
            int newStage = PickStage(throttle);
            if (newStage != currentPropStage)
            {
                // The old stage mesh is hidden before the index changes, so only one stage mesh is
                // visible.
                stages[currentPropStage].propMesh.gameObject.SetActive(false);

                currentPropStage = newStage;
            }
            stages[currentPropStage].propMesh.gameObject.SetActive(true);
        }
    }

    public void EnableStaticProp()
    {
        // Without a static mesh this does nothing, and the stage meshes stay as they are.
        if (staticPropMesh != null)
        {
            foreach (var stg in stages)
            {
                stg.propMesh.gameObject.SetActive(false);
            }

            staticPropMesh.gameObject.SetActive(true);
        }
    }

    int PickStage(float throttle)
    {
        int currStage = 0;
        // Scans from the start and keeps the last stage whose beginThrottle the throttle reaches,
        // stopping at the first one it does not. With begin values 0, 0.4 and 0.8, a throttle of
        // 0.5 selects stage 1. Stage 0 is returned when none is reached, so stages must be in
        // rising order.
        for (int i = 0; i < stages.Length; i++)
        {
            PropellerStage stage = stages[i];
            if (throttle >= stage.beginThrottle)
            {
                currStage = i;
            }
            else
            {
                break;
            }
        }
        return currStage;
    }
}
