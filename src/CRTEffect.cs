/*
 * Stretches this object to twice the screen's aspect ratio, then tiles its main texture
 * screen-size-over-texture-size times on each axis, multiplied by scaling.
 */
using UnityEngine;

public class CRTEffect : MonoBehaviour
{

	public float scaling = 1.0f;

	void Awake()
	{
		var originalScale = (float)Screen.width / Screen.height;
		transform.localScale = new Vector3(originalScale, 1, 1) * 2;

		var originalTexture = GetComponent<Renderer>().material.mainTexture;
		Vector2 textureScale = new Vector2(Screen.width * (1f / originalTexture.width), Screen.height * (1f / originalTexture.height));
		GetComponent<Renderer>().material.mainTextureScale = textureScale * scaling;
	}
}
