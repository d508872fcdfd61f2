/*
 * Static lookups and preparation for prefabs. The lookups find a prefab's Description component,
 * its graphics root, and its skin and decal materials. PrepareVisualPrefab strips an instance of
 * trails, sound and engine effects and moves it to the GUI layer. Each lookup tries several places
 * in order and returns null when all of them fail.
 */
using UnityEngine;

public class PrefabUtils 
{
    public static Description GetDescription (GameObject prefab)
    {
        Description d = prefab.GetComponent<Description>();
        if (d == null)
        {
            // GetComponentInChildren also checks the object itself, and by default only finds
            // active children.
            d = prefab.GetComponentInChildren<Description>();
        }
        if (d == null)
        {
            d = prefab.GetComponent<Description>();
        }
        if (d == null)
        {
            // As a last resort, only the first direct child is checked.
            if (prefab.transform != null && prefab.transform.childCount > 0)
            {
                Transform graph = prefab.transform.GetChild(0);
                if (graph != null)
                    d = graph.GetComponent<Description>();
            }
        }

        return d;
    }

    public static Transform GetGraphicsRoot(GameObject prefab, string graphicsLocation = null)
    {
        Transform g = null;
        if (!string.IsNullOrEmpty(graphicsLocation))
        {
            // Transform.Find treats the string as a path of child names, such as a/b, relative to
            // the prefab.
            g = prefab.transform.Find(graphicsLocation);
        }
        if (g == null)
        {
            g = prefab.transform.Find("graphics");
        }
        if (g == null)
        {
            // Searches the whole hierarchy when no direct child is named graphics.
            g = Utils.FindInHierarchy(prefab.transform, "graphics");
        }

        return g;
    }

    public static Material GetSkinMaterial(GameObject skinPrefab)
    {
        Transform g = skinPrefab.transform.Find("graphics");

        if (g != null)
        {
            // sharedMaterial is the material asset shared by every renderer that uses it, so
            // changing it alters all of them.
            return g.GetComponent<Renderer>().sharedMaterial;
        }

        return null;
    }

    public static Material GetDecalMaterial(GameObject skinPrefab)
    {
        Material paintMat = null;
        Transform g = skinPrefab.transform.Find("decals");
        if (g != null)
        {
            paintMat = g.GetComponent<Renderer>().sharedMaterial;
        }
        return paintMat;
    }

    public static void PrepareVisualPrefab(GameObject obj)
    {
        obj.transform.localScale = Vector3.one;
        Utils.SetLayer(obj.transform, LayerMask.NameToLayer("GUI"));

        TrailRenderer[] trails = obj.GetComponentsInChildren<TrailRenderer>();
        foreach (var trail in trails)
        {
            trail.gameObject.SetActive(false);
        }

        AudioSource[] audios = obj.GetComponentsInChildren<AudioSource>();
        foreach (AudioSource audio in audios)
        {
            audio.enabled = false;
        }

        Transform afterburner = obj.transform.Find("afterburner");
        if (afterburner != null)
        {
            afterburner.gameObject.SetActive(false);
            // Iterating a Transform visits its direct children, and each one is deactivated along
            // with the afterburner object.
            foreach (Transform a in afterburner)
            {
                a.gameObject.SetActive(false);
            }
        }

        Propeller[] props = obj.GetComponentsInChildren<Propeller>();
        foreach (Propeller prop in props)
        {
            // Switches each propeller to its static mesh so it appears stopped.
            prop.EnableStaticProp();
        }
    }
}
