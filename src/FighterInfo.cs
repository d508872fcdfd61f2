/*
 * Loads an OBJ mesh from the mod root onto an aircraft's model. On Awake, the loader makes a
 * FighterInfo with a fixed file name and calls LoadMesh on its own transform. The flight values in
 * FighterInfo are defaults that are not read here.
 */
using UnityEngine;

public class FighterInfoLoader : MonoBehaviour
{
    public FighterInfo info;

    void Awake()
    {
        info = new FighterInfo();

        info.meshFileName = "fighter_basilisk.obj";
        info.LoadMesh(info.meshFileName, transform);
    }
}

public class FighterInfo
{
    public string meshFileName = string.Empty;

    public float maxThrust = 1000.0f;
    public float maxSpeed = 100.0f;
    public float throttleChangeSpeed = 0.5f;
    public float maxFuel = 10.0f;
    public float bankSpeed = 1.0f;
    public float stallAirspeed = 10.0f;
    public float wingArea = 15.0f;
    public float baseDrag = 2.0f;
    public float climbPerformance = 3.0f;
    public float divePerformance = 1.5f;
    public float dragCoefficient = 0.05f;
    public float ceiling = 2000;

    public void LoadMesh(string loadMeshFromFile, Transform fighterTransform)
    {
        // An empty name skips loading and leaves the existing mesh in place.
        if (!string.IsNullOrEmpty(loadMeshFromFile))
        {
            ShinObjImporter obj = new ShinObjImporter();
            // The path is plain string concatenation, so modRootDir must end with its own
            // separator.
            Mesh objMesh = obj.ImportFile(ModLoader.modRootDir + loadMeshFromFile);
            Transform modelTransform = fighterTransform.Find("graphics/mesh");
            modelTransform.GetComponent<MeshFilter>().mesh = objMesh;
            modelTransform.localScale = Vector3.one;
        }
    }
}
