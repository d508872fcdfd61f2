/*
 * Once, in Start, hands the MeshFilter's own mesh instance to Utils.AddBackfacesToMesh.
 */
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
public class BackfaceMesh : MonoBehaviour
{
    private Mesh backFaceMesh;

    // Use this for initialization
    void Start()
    {
        if (backFaceMesh == null)
        {
            backFaceMesh = GetComponent<MeshFilter>().mesh;
            Utils.AddBackfacesToMesh(backFaceMesh);
        }
    }
}
