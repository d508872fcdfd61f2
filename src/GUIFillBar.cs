/*
 * Shows a 0–1 value as a bar and clamps the value when it is set. If a slider is assigned it is
 * used; otherwise a filled image gets the fill amount. Any other image has its width set to that
 * fraction of this object's width.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class GUIFillBar : MonoBehaviour
{
    public Slider slider;
    public Image barImage;
    private RectTransform rect;
    private RectTransform barRect;
    private float _value = 1f;

    public float value {
        get { return _value; }
        set { 
            _value = Mathf.Clamp(value, 0.0f, 1.0f);

            if(slider != null)
            {
              slider.value = _value;
            }
            else if (barImage.type == Image.Type.Filled) 
            {
                 barImage.fillAmount = _value;
            } 
            else 
            {
                // Relies on Awake having set both rects. For example, a 400-wide rect with a value
                // of 0.25 gives a 100-wide bar.
                barRect.sizeDelta = new Vector2(rect.rect.width * _value , 0.0f);
            }
        }
    }
    
    private void Awake()
    {
        rect = GetComponent<RectTransform>();
        barRect = barImage.gameObject.GetComponent<RectTransform>();
    }
}
