/*
 * Once on Start, allocates bytes arrays of bytes bytes each, then drops them; 1024 gives about 1
 * MB.
 */
using UnityEngine;

public class GCPreallocator : MonoBehaviour
{
    public int bytes = 1024; //1kb per tick

    private void Start()
    {
        object[] junk = new object[bytes];
        for (int i = 0; i < bytes; i++)
        {
            junk[i] = new byte[bytes];
        }
        junk = null;
    }
}
