/*
 * Plain data records for saved game state: sites, height maps and chunks, world, player and
 * character records, blazons, dungeon floors and rooms, and generated items. Each record derives
 * from SerializedData.BaseData and uses that class's helpers for disk writes and for converting
 * numbers and colours. Records nest by field: a site holds its dungeon, a dungeon holds floors, a
 * floor holds rooms, and a chunk holds its continent, which supplies the root of its file paths.
 * Most records only hold values; MapData and GeneratedItemData also convert between stored values
 * and Unity objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Calnolor.Data
{
	public class SiteData : SerializedData.BaseData
	{
		public uint      id;
		public string    name;
		public int[]     position;
		public string    siteType;
		public DungeonData dungeon;
	}

    public class MapData : SerializedData.BaseData
    {
        public int width;
        public int height;
        public int[] heightPixels;

        /// <summary>
        /// Reads heightPixels in row-major order, so grid cell (x, y) comes from index y * width +
        /// x; with width 4, cell (1, 2) reads index 9. heightPixels needs at least width * height
        /// entries, or indexing throws.
        /// </summary>
        public float[,] LoadMap()
        {
            int sizex = this.width;
            int sizey = this.height;

            float[,] map = new float[sizex,sizey];
            int x, y;
            int i = 0;
            // go through grid
            for (y = 0; y < sizey; ++y)
            {
                for (x = 0; x < sizex; ++x)
                {
                    // convert pixel to grid
                    map[x,y] = SerializedData.BaseData.ConvertFakeFloat(this.heightPixels[i]);
                    ++i;
                }
            }
            return map;
        }

        /// <summary>
        /// Keeps only each pixel's red channel, times 100 and truncated by the int cast, so r =
        /// 0.456 gives 45. It returns the array and leaves heightPixels unchanged.
        /// </summary>
        public int[] StoreMap(Texture2D texture)
        {
            var pixels = texture.GetPixels();
            var heightValues = new int[pixels.Length];
            for (int i = 0; i < heightValues.Length; i++)
            {
                heightValues[i] = (int)(pixels[i].r * 100f);
            }
            return heightValues;
        }
    }

	public class ChunkData : MapData
	{
		public ContinentData continent;

		public int   x;
		public int   y;

        /// <summary>
        /// Each path has the form root + "chunks/" + x_y_kind + ".png", so chunk (3, -1) gets
        /// "chunks/3_-1_height.png" after the root; continent must be set first, or these getters
        /// throw.
        /// </summary>
        public string heightMapFile { get { return string.Format(baseFormat, this.continent.GetRoot(), this.x, this.y, "height"); } }
        public string colorMapFile  { get { return string.Format(baseFormat, this.continent.GetRoot(), this.x, this.y, "color");  } }
        public string vegMapFile    { get { return string.Format(baseFormat, this.continent.GetRoot(), this.x, this.y, "veg");    } }

        public static readonly string baseFormat = "{0}chunks/{1}_{2}_{3}.png";

        public void SaveMapsToFile(Texture2D height, Texture2D color, Texture2D veg)
        {
            SerializedData.BaseData.SaveTextureToFile(height, this.heightMapFile);
            SerializedData.BaseData.SaveTextureToFile(color, this.colorMapFile);
            SerializedData.BaseData.SaveTextureToFile(veg, this.vegMapFile);
        }
	}

	// world and continent information should only refer to static elements
	// they should not refer to variable game play state
	public class WorldData : SerializedData.BaseData
	{
		public int seed;
		public long time;
	}

	public class PlayerData : SerializedData.BaseData
	{
		public int skillPoints;
		public string[] skillTrees;
	}

	public class CharacterData : SerializedData.BaseData
	{
		public string name;
		public int    gender   = 1;
		public bool   dead;
		/// <summary>
		/// Equipment lists start with fixed lengths: four equipped, four accessory, eight backpack
		/// and four slot entries.
		/// </summary>
		public string[] equipped    = new string[4];
		public string[] accessories = new string[4];
		public string[] backpack    = new string[8];
        public string[] slots       = new string[4];
		public int[]  worldPosition;
		public Dictionary<string, int> stats;
		public Dictionary<string, int> abilities;
		public string[] skillTrees;
		
		// inventory
		public Dictionary<string, string> inventory;
		
		public long time;

		/// <summary>
		/// The path is relative and built from name, so two characters with the same name share one
		/// file.
		/// </summary>
		public string filename { get { return string.Format("../Save/character_{0}.json", name); } }
	}

	public class BlazonData : SerializedData.BaseData
	{
		public string   maskFile;
		public string[] textureFiles;
	}

    #region Dungeon Generation
    public class DungeonData : SerializedData.BaseData
    {
        public string       name;
        public uint         siteId;
        /// <summary>
        /// Floors count from 1 by default.
        /// </summary>
        public int          currentFloor = 1;
        public int          lastFloor;
        public List<FloorData> floors;
    }

    public class FloorData : SerializedData.BaseData
    {
        public List<RoomData> rooms;
    }
    
    public class RoomData : SerializedData.BaseData
    {
        public string roomTypeName;
        public int[]  position;
        public int    yRotation;
        public int    sideRoomRot;
    }
    #endregion


    #region Loot/Loot Generation Data
	public class GeneratedItemData : SerializedData.BaseData
	{
		public string[] meshNames;
		public string[] colors;
		public string   baseItemPrefabName;
		public string   builderClass;

		/***********/
		/* !MESHES */
		/***********/
		public GameObject[] GetMeshes()
		{
			// Resources.Load returns null for a missing path, and the "as" cast gives null for a
			// non-GameObject, so entries can be null.
			GameObject[] meshes = new GameObject[this.meshNames.Length];
			for (int i = 0; i < this.meshNames.Length; ++i)
			{
				meshes[i] = Resources.Load(this.meshNames[i]) as GameObject;
			}
			return meshes;
		}

		public void StoreMeshes(string resourceRoot, GameObject[] meshObjects)
		{
			this.meshNames = new string[meshObjects.Length];
			for (int i = 0; i < meshObjects.Length; ++i)
			{
				// resourceRoot is prepended as is, so it needs its own trailing separator:
				// "Items/" and "Sword" give "Items/Sword".
				this.meshNames[i] = resourceRoot + meshObjects[i].name;
			}
		}

		/***********/
		/* !COLORS */
		/***********/
		public void StoreColors(Color[] newColors)
		{
			// Colors are stored as strings at the same indexes as the input, and GetColors turns
			// them back in that order.
			this.colors = new string[newColors.Length];
			for (int i = 0; i < newColors.Length; ++i)
			{
				this.colors[i] = SerializedData.BaseData.StoreHTMLColor(newColors[i]);
			}
		}
		
		public Color[] GetColors()
		{
			Color[] newColors = new Color[this.colors.Length];
			for (int i = 0; i < this.colors.Length; ++i)
			{
				newColors[i] = SerializedData.BaseData.ConvertHTMLColor(this.colors[i]);
			}
			return newColors;
		}
	}
    #endregion
}
