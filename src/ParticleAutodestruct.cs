/*
 * Non-looping particle systems call Recycle after one duration. DestroyGracefully detaches a
 * system, stops its looping and emission, and destroys it one duration later.
 */
using UnityEngine;

#pragma warning disable
public class ParticleAutodestruct : MonoBehaviour {

    void Start() {
        if (!GetComponent<ParticleSystem>().loop) {
            Invoke("Recycle", GetComponent<ParticleSystem>().duration);
        }
    }

    void Recycle() {
        gameObject.Recycle();
    }

    public void DestroyGracefully() {
        DestroyGracefully(gameObject);
    }

    public static void DestroyGracefully(GameObject go) {
        go.transform.parent = null;
        go.GetComponent<ParticleSystem>().loop = false;
        go.GetComponent<ParticleSystem>().enableEmission = false;
        Destroy(go, go.GetComponent<ParticleSystem>().duration);
    }
}
