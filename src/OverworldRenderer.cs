/*
 * Spawns square-grid overworld chunks lazily around a focus. StartUp copies the continent
 * heightmap, prepares an empty terrain mesh object and a discovered mask, and only then lets
 * Update run. When the focus's floored scenery-local position changes, Update checks a square
 * window of cells around it and starts drawGrid, which spawns one chunk prefab per undiscovered
 * cell above a small height. The discovered mask is the shared state that keeps a cell from being
 * spawned twice. Hex-grid worlds disable the component.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class OverworldRenderer : MonoBehaviour {
  public Overworld overworld;
  public Transform focus;
  /// <summary>
  /// Continent heightmap indexed [x,y]; each value is used as the lerp factor for a chunk's
  /// elevation.
  /// </summary>
  public float[,] grid;
  /// <summary>
  /// Set for a cell just before its chunk spawns, so concurrent drawGrid runs over the same window
  /// skip it.
  /// </summary>
  public bool[,] discovered;
  public Dictionary<string,int> blockTypeColorMap;
  public Texture2D mapTexture;
  /// <summary>
  /// drawGrid waits 1/chunksPerFrame seconds after each chunk, so 60 gives about 1/60 s between
  /// spawns.
  /// </summary>
  public float chunksPerFrame = 60;
  /// <summary>
  /// Side of the square window in cells; 32 covers offsets -16 to 15 from the centre on each axis.
  /// </summary>
  public int focusRadius = 32;
  private bool heightmapLoaded;
  private Vector3 currentPos = Vector3.zero;
  private float focusRadiusToCameraDistanceRatio = 2;
  private Vector2 sectorSize = new Vector2(64,64);
  Vector2 worldSize;
  Transform terrain;
	Mesh terrainMesh;

  private int[] bounds;
  private Vector2 currentSector;
  
  
  // Use this for initialization
  void Start () {
    bounds = new int[4];
    StartCoroutine("StartUp");
  }
  
  IEnumerator StartUp () {
    yield return new WaitForSeconds(0.001f);
    
    if (overworld == null) overworld = FindObjectOfType<Overworld>();
    // Hex-grid worlds are not drawn here; the component turns itself off and heightmapLoaded stays
    // false.
    if(overworld.UseHexGrid) {
      enabled = false;
      yield break; 
    }
    
    grid = overworld.continentGen.grid;
    
    terrainMesh = new Mesh();
    terrainMesh.MarkDynamic();
    terrainMesh.name = "OverworldRenderer_TerrainMesh";
    
    terrain = new GameObject("Terrain").transform;
		terrain.gameObject.isStatic = true;
		var meshFilter = terrain.gameObject.AddComponent<MeshFilter>();
		meshFilter.sharedMesh = terrainMesh;
		var render = terrain.gameObject.AddComponent<MeshRenderer>();
		render.material = overworld.chunkMaterial;
		var collider = terrain.gameObject.AddComponent<MeshCollider>();
		collider.sharedMesh = terrainMesh;
		
		mapTexture = Utils.DrawGridOnTexture(grid);
		
		worldSize = new Vector2(grid.GetLength(0),grid.GetLength(1));
		discovered = new bool[grid.GetLength(0),grid.GetLength(1)];
    for(int x = 0; x < discovered.GetLength(0); x++){
      for(int y = 0; y < discovered.GetLength(1); y++){
        discovered[x,y] = false;
      }
    }
    heightmapLoaded = true;
  }
	
	// Update is called once per frame
	void Update () {
	  if(!heightmapLoaded) return;
	  
	  var _pos = transform.position;
	  if(focus != null) _pos = focus.position;
    // Working in scenery-local space, floored and with y zeroed, means height changes or sub-cell
    // movement don't trigger a new check.
    var worldPos = overworld.scenery.InverseTransformPoint(_pos);
    worldPos.x = Mathf.Floor(worldPos.x);
    worldPos.y = 0;
    worldPos.z = Mathf.Floor(worldPos.z);
    
	  if(worldPos != currentPos) {
      // Integer division gives the centre cell, e.g. x 37 with chunkSize.x 8 gives column 4.
      bounds[0] = (int)worldPos.x/(int)overworld.chunkSize.x;
      bounds[1] = (int)worldPos.z/(int)overworld.chunkSize.y;
      bounds[2] = focusRadius;
      bounds[3] = focusRadius;
      // The same bounds array is reused by every drawGrid started, so a newer move rewrites the
      // values an earlier call was given.
      if(NeedToDraw(bounds)){
        StartCoroutine("drawGrid",bounds);
      }
      currentPos = worldPos;
	  }
	}
	
	/// <summary>
	/// args are centre x, centre y, width and height; cells outside the grid are skipped, and the
	/// first undiscovered cell above 0.01 returns true.
	/// </summary>
	public bool NeedToDraw(int[] args){
	  if(grid == null) return false;
    var centerx = args[0];
    var centery = args[1];
    var sizex = args[2];
    var sizey = args[3];
    int gridWidth = grid.GetLength(0);
    int gridHeight = grid.GetLength(1);
	  for(int y = centery - sizey/2; y < (centery + sizey/2); y++) {
      for(int x = centerx - sizex/2; x < (centerx + sizex/2); x++) {
        if(x < 0 || y < 0 || x >= gridWidth || y >= gridHeight) continue;
        if(!discovered[x,y]){
          if(grid[x,y] > 0.01f){
            return true;
          }
        }
      }
    }
    return false;
	}
	
	IEnumerator drawGrid(int[] args){
	  if(grid == null) yield return null ;
    var centerx = args[0];
    var centery = args[1];
    var sizex = args[2];
    var sizey = args[3];
    int gridWidth = grid.GetLength(0);
    int gridHeight = grid.GetLength(1);
    List<GameObject> chunksCreated = new List<GameObject>();
	  
	  for(int y = centery - sizey/2; y < (centery + sizey/2); y++) {
      for(int x = centerx - sizex/2; x < (centerx + sizex/2); x++) {
        if(x < 0 || y < 0 || x >= gridWidth || y >= gridHeight) continue;
        if(!discovered[x,y]){
          if(grid[x,y] > 0.01f){
            discovered[x,y] = true;
            // Heightmap 0 maps to 1 and 1 maps to maxElevation, e.g. 0.5 with maxElevation 21
            // gives 11.
            var realElevation = Mathf.Lerp(1,overworld.maxElevation,grid[x,y]);
            var pos = overworld.HexToWorldPosition(new Vector3(x,realElevation,y));
            var chunk = Instantiate(overworld.chunkPrefab,Vector3.zero,Quaternion.identity);
            chunk.name = string.Format("({0},{1})",x,y);
  		      chunk.transform.parent = overworld.scenery;
  		      chunk.transform.localPosition = pos ;
            // Integer Random.Range excludes the max, so the turn is 0, 60, 120, 180 or 240
            // degrees.
            chunk.transform.Rotate(0,UnityEngine.Random.Range(0,5)*60,0);
            chunk.isStatic = true;
            
            string blockType = "grass";

            blockType = overworld.GetBiomeAt(x,y);
            
            // Every child piece gets the biome's palette colour and, when set, the chunk material.
            for(int ch = 0; ch < chunk.transform.childCount; ch++){
              var child = chunk.transform.GetChild(ch);
              PaletteTexture.Instance.SetUVsToColor(child.gameObject,overworld.GetBiomeColorIndex(blockType));
              if(overworld.chunkMaterial != null) {
                var r = child.GetComponent<Renderer>();
                if(r != null){
                    r.sharedMaterial = overworld.chunkMaterial;
                }
              }
            }
            yield return new WaitForSeconds(1f/chunksPerFrame);
          }
        }
      }
    }
	}
	
	/// <summary>
	/// Merges the given meshes in world space with the current terrain into a copy, hides their
	/// objects, destroys the old mesh and points filter and collider at the new one.
	/// </summary>
	void AddMeshesToTerrain(MeshFilter[] meshfilters){    
  
    CombineInstance[] combine = new CombineInstance[meshfilters.Length + 1];
    for (int i = 0; i < meshfilters.Length; i++) {
        combine[i].mesh = meshfilters[i].sharedMesh;
        combine[i].transform = meshfilters[i].transform.localToWorldMatrix;
        meshfilters[i].gameObject.SetActive(false);
    }
    // The last slot holds the existing terrain so earlier merges are kept.
    combine[meshfilters.Length].mesh = terrainMesh;
    combine[meshfilters.Length].transform = terrain.localToWorldMatrix;
    
    var tempMesh = Instantiate(terrainMesh) as Mesh;
    tempMesh.CombineMeshes(combine);
    DestroyImmediate(terrainMesh);
    terrainMesh = tempMesh;
  
    terrain.GetComponent<MeshFilter>().sharedMesh = terrainMesh;
    terrain.GetComponent<MeshCollider>().sharedMesh = terrainMesh;
	}
	
	/// <summary>
	/// Each hex neighbour lower than this cell turns piece hex_piece_(i+1) into the sloped mesh;
	/// neighbours are indexed directly, so x,y must lie inside the grid edge.
	/// </summary>
	void AdjustSlopes(Transform chunk, float[,] grid, int x, int y){
    float threshold = 0f;
    
  
    float h = grid[x,y];
    for(int i = 0; i < Overworld.hexOffsets.Length; i++) {
      Vector2 offset = Overworld.hexOffsets[i];
      float offset_value = grid[x + (int)offset.x,y + (int)offset.y];

      if (offset_value < h - threshold) {
          int j = i + 1;
          
          var tile = chunk.Find("hex_piece_" + j);
          tile.GetComponent<MeshFilter>().sharedMesh = overworld.slopedMesh;
          tile.GetComponent<MeshCollider>().sharedMesh = overworld.slopedMesh;
      }
    }
	}
	
	/// <summary>
	/// Floors hex position by 64x64 sectors, so negatives round down, e.g. (130,-5) gives (2,-1).
	/// </summary>
	Vector2 GetCurrentSectorPosition(){
    Vector2 hexPos = overworld.WorldToHexPosition(transform.position);
    int ix = Mathf.FloorToInt(hexPos.x / sectorSize.x);
    int iy = Mathf.FloorToInt(hexPos.y / sectorSize.y);
    return new Vector2(ix,iy);
    
	}
  
}
