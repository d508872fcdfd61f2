/*
 * Chooses grid cells for sites. A SpotFitness delegate decides which cells qualify,
 * GetFirstValidSpot and generateValidSpots scan row by row and turn cells into positions with
 * height raised by sea level, and ChooseRegularSpots samples randomly from those candidates while
 * trying to keep them apart.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class SiteGenerator : MonoBehaviour {
  public SkyRogueContinentGenerator continentGenerator;
  public Overworld overworld;
  
  public Vector3 GetFirstValidSpot(float[,] mapGrid, SpotFitness fitness) {
    for(int y = 0; y < mapGrid.GetLength(1); y++) {
      for(int x = 0; x < mapGrid.GetLength(0); x++) {
        if(fitness(x,y,mapGrid))
          return new Vector3(x,mapGrid[x,y] + overworld.seaLevel, y);
      }
    }
    
    // Returned when no cell passes the fitness test.
    return Vector3.zero;
  }
  public List<Vector3> generateValidSpots(float[,] mapGrid, bool[,] occupied, SpotFitness fitness) {
    List<Vector3> result = new List<Vector3>();
    for(int y = 0; y < mapGrid.GetLength(1); y++) {
      for(int x = 0; x < mapGrid.GetLength(0); x++) {
        // occupied must be at least as large as mapGrid in both dimensions.
        if(occupied[x,y] == false) {
          if(fitness(x,y,mapGrid)) {
            float terrainHeight = mapGrid[x,y] + overworld.seaLevel;
            result.Add(new Vector3(x,terrainHeight, y));
          }
        }
      }
    }
    
    return result;
  }
  
  public List<Vector3> ChooseRegularSpots(List<Vector3> spots, int count, float spacing) {
    return ChooseRegularSpots(spots, count, spacing, Vector3.zero);
  }
  /// <summary>
  /// Draws with replacement, so a spot can repeat; spots must not be empty, and avoidPos equal to
  /// Vector3.zero means none.
  /// </summary>
  public List<Vector3> ChooseRegularSpots(List<Vector3> spots, int count, float spacing, Vector3 avoidPos) {
    List<Vector3> result = new List<Vector3>();

    const int numAttemptsTillFailure = 20;
    int numAttempts = 0;
    for(int i = 0; i < count; i++) {
      Vector3 spot = spots[UnityEngine.Random.Range(0,spots.Count)];
      
      // Avoid previously added
      bool tooClose = avoidPos != Vector3.zero && new Vector2(spot.x - avoidPos.x, spot.z - avoidPos.z).magnitude < spacing;
      // Distance to avoidPos is also checked before this loop, so the first spot chosen is
      // tested against it too.
      for(int v = 0; v < result.Count; v++) {
        Vector3 spot2 = result[v];
        
        // Distance to earlier picks includes height, while distance to avoidPos is measured flat
        // on x and z.
        float mag = (spot - spot2).magnitude;
        float mag2 = float.PositiveInfinity;
        if(avoidPos != Vector3.zero) {
          Vector2 a = new Vector2(avoidPos.x, avoidPos.z);
          Vector2 b = new Vector2(spot.x, spot.z);
          mag2 = (b - a).magnitude;
        }
        if(mag < spacing || mag2 < spacing) {
          tooClose = true;
          break;
        }
      }
      // A too-close draw is retried; after 20 retries the next draw is kept, close or not, with an
      // error logged, and the counter resets for the next spot.
      if(tooClose && numAttempts < numAttemptsTillFailure) {
        numAttempts++;
        i--;
        continue;
      } else {
        if(numAttempts >= numAttemptsTillFailure) {
          // Warn
          Debug.LogError("Couldn't find a spot far enough away! spacing: " + spacing);
        }
        numAttempts = 0;
      }
      
      result.Add(spot);
    }
    return result;
  }
  
  /// <summary>
  /// Returns whether cell x,y of grid is acceptable.
  /// </summary>
  public delegate bool SpotFitness(int x, int y, float[,] grid);
}
