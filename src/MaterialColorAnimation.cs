/*
 * Cycles a shared material's color from start to end and back again. The color is reset on start
 * and on destroy because changes to a shared material affect every renderer using it.
 */
using UnityEngine;

public class MaterialColorAnimation : MonoBehaviour 
{
	public Material sharedMaterial;
	public Renderer instanceRenderer;
	public Color startColor;
	public Color endColor;
	
	public float speed = 1f;
	
	float t = 0f;
	
	void Start()
	{
		if (sharedMaterial != null)
			sharedMaterial.color = startColor;
	}
	
	void OnDestroy()
	{
		if (sharedMaterial != null)
			sharedMaterial.color = startColor;
	}
	
	void Update()
	{
		if (sharedMaterial != null)
		{
			sharedMaterial.color = Color.Lerp(startColor, endColor, t);
			// speed is seconds per cycle: with speed 2, t gains 0.5 per second.
			t += Time.deltaTime / speed;
			
			if (t > 1f)
				t--;
		}
	}
}
