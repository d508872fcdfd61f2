/*
 * Inspector-editable drag coefficient and lift coefficient curve for a flight model.
 */
using System;
using UnityEngine;

[Serializable]
public class FlightModelSettings
{
    public float dragCoefficient = 0.05f;
    public AnimationCurve liftCoefficient;
}
