/*
 * Overrides fog for one camera: before it renders, the global fog flag is saved and enableFog
 * applied, and the saved flag is restored after rendering.
 */
using UnityEngine;

[AddComponentMenu ("Rendering/Fog Layer")]
[RequireComponent (typeof (Camera))]
public class FogLayer : MonoBehaviour {

	public bool enableFog = true;
	private bool revertFogState;
	
	void OnPreRender() {
		revertFogState = RenderSettings.fog;
		if (enableFog != RenderSettings.fog) {
			RenderSettings.fog = enableFog;
		}
	}
	
	void OnPostRender() {
		if (revertFogState != RenderSettings.fog) {
			RenderSettings.fog = revertFogState;
		}
	}
}
