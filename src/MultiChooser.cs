/*
 * A Chooser variant that adds a texture field for choice indicators.
 */
using UnityEngine;
using UnityEngine.UI;

public class MultiChooser : Chooser
{
    public Texture2D choiceIndicators;
}
