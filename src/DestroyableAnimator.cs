/*
 * Plays a configurable death on receiving the OnKill message, which Destroyable broadcasts through
 * the object when it dies. It spawns an optional boom, then either destroys the object outright or
 * applies the chosen effects on root, the object itself by default. The effects are a fade to a
 * dark corpse color, sinking below ground, or detaching and launching as a physics body. The
 * component removes itself at the end, and SpawnExtraBooms is shared with Destroyable.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Destroyable))]
public class DestroyableAnimator : MonoBehaviour {

	public Transform root;
	public KillAnimation killAnimation;
	public GameObject boom;
	public bool fadeToBlack;
	public bool extraBooms;
	Destroyable destroyable;
	
	Color corpseColor = new Color(0.2f, 0.1f, 0.1f);

	//kill
	public void OnKill(){

		if(!enabled){
			return;
		}
		// Disabling at once makes a repeated OnKill do nothing.
		enabled = false;
		
		//spawn a boom
		if(boom != null){
			boom.Spawn(transform.position, transform.rotation);
		}

		// Destroy skips every other effect, though the boom has already spawned.
		if(killAnimation == KillAnimation.Destroy){
			Destroy(gameObject);
			return;
		}

		if(root == null){
			root = transform;
		}

		if(fadeToBlack){
			var truegraphics = PrefabUtils.GetGraphicsRoot(gameObject);
			if(truegraphics != null){
				foreach(Transform child in truegraphics){
					iTween.ColorTo(child.gameObject, corpseColor, 1.0f);
				}
				
				if(root.GetComponent<Renderer>() != null){
					iTween.ColorTo(root.gameObject, corpseColor, 1.0f);
				}
			}else{
				iTween.ColorTo(gameObject, corpseColor, 1.0f);
			}
		}

		if(killAnimation == KillAnimation.Sink){
			var corpseLookY = -10f;
			var truegraphics = PrefabUtils.GetGraphicsRoot(gameObject);
			if(truegraphics != null){
				if(root.GetComponent<Renderer>() != null){
					corpseLookY = -root.GetComponent<Renderer>().bounds.extents.y;
				}
			}else{
				// Without a graphics root, this transform sinks instead, by half its renderer's
				// vertical extent.
				root = transform;
				if(GetComponent<Renderer>() != null){
					corpseLookY = -GetComponent<Renderer>().bounds.extents.y/2f;
				}
			}
			root.DOMoveY(corpseLookY, 3.0f).SetEase(Ease.OutQuad);
		}

		if(killAnimation == KillAnimation.PopUp){
			PopUp(transform);
		}

		if(killAnimation == KillAnimation.DropOff){
			// DropOff is PopUp with mass 10, so the same push lifts the body far less.
			PopUp(transform, 10f);
		}

		if(extraBooms){
			SpawnExtraBooms(root, boom);
		}
		
		Destroy(this);
	}
	
	/// <summary>
	/// Adds a BoomSpawner on the root only when a mesh is found at or below it, and triggers it at
	/// once with that mesh.
	/// </summary>
	public static void SpawnExtraBooms(Transform rootTransform, GameObject boomPrefab){
		var meshFilter = rootTransform.GetComponentInChildren<MeshFilter>();
		if(meshFilter){
			var spawner = rootTransform.gameObject.AddComponent<BoomSpawner>();
			spawner.prefab = boomPrefab;
			spawner.sourceMesh = meshFilter.sharedMesh;
			spawner.OnKill();
		}
	}
	
	void PopUp(Transform corpse, float mass = -1){
		corpse.SetParent(null);
		var rb = corpse.GetComponent<Rigidbody>();
		if(rb == null){
			rb = corpse.gameObject.AddComponent<Rigidbody>();
		}else{
			rb.isKinematic = false;
			rb.useGravity = true;
		}

		// A mass of zero or below, including the default −1, keeps the body's current mass.
		if(mass > 0){
			rb.mass = mass;
		}
		
		var randomDisplacement = new Vector3();
		randomDisplacement.x = UnityEngine.Random.value - 0.5f;
		randomDisplacement.y = UnityEngine.Random.value - 0.5f;
		randomDisplacement.z = UnityEngine.Random.value - 0.5f;
		rb.AddForce(0, 3000, 0);
		rb.AddTorque(randomDisplacement * 200f);
	}
}
