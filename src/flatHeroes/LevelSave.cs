/*
 * Defines the XML-serialized form of a level and the static helpers that write, rename and read
 * level files. Saving and moving use File APIs on the Assets/Resources path, while loading uses
 * Resources.Load; both use the levels or demoLevels folder chosen from Publishing content. After a
 * load, each enemy wave's spawn spline gets its tangents rebuilt, and during play s_loadLevelEvent
 * fires unless the caller opts out.
 */
using UnityEngine;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using lemon;

namespace flatHeroes
{
    /// <summary>
    /// Public fields, so XmlSerializer writes and reads all three.
    /// </summary>
    public class PlatformSave
    {
        public Vector3 position;
        public float length;
        public Vector3 upVector;
    }

    public class LevelSave
    {
        public string name;
        public string songDefault = string.Empty;
        public EnemyStage enemyStage;
        public float squareSize;
    	public List<Vector3> playerSpawnPositions;
        public float platformDensity;
        public bool[] activeAddOns;
        public bool[] dangerWalls;
        public bool isBoss;
        public PlatformSave[] platformList;

    	public bool hasDefaultSong;
    	public bool forceSong;

        public int scoreGoalPlatinum;
        public int scoreGoalGold;
        public int scoreGoalSilver;
        public int scoreGoalBronze;
        
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It gives 9 add-on flags and 4
        /// danger-wall flags, all false, plus an empty platform list, so a file lacking those
        /// elements still loads with usable arrays.
        /// </summary>
        public LevelSave()
        {
            enemyStage = new EnemyStage();
            activeAddOns = new bool[9];
            dangerWalls = new bool[4];
            platformList = new PlatformSave[0];
            
            for (int i = 0; i < 9; i++)
            {
                activeAddOns[i] = false;
            }
            
            for (int i = 0; i < dangerWalls.Length; i++)
            {
                dangerWalls[i] = false;
            }
        }
    }

    public class SaveLoadLevel
    {
        public static string levelsExtension = ".txt";
        
        /// <summary>
        /// Dispatched by LoadLevel during play, so listeners hear each level load.
        /// </summary>
        public static lemon.Event s_loadLevelEvent = new lemon.Event();
        
        public static string GetLevelPath()
        {
            // This path is relative to the working directory, so writing here only reaches the
            // project's Resources folder when that directory is the project root, as in the
            // editor.
            string levelPath = "Assets/Resources/" + GetLevelsFolder();
            return levelPath;
        }
        public static string GetLevelsFolder()
        {
            string levelPath = string.Empty;
            if (Publishing.Get().content != Publishing.Content.Demo)
            {
                levelPath += "levels/";
            }
            else
            {
                levelPath += "demoLevels/";
            }
            
            return levelPath;
        }

        public static void SaveLevel(LevelSave level, string levelName)
        {
            string dest = GetLevelPath()+levelName+levelsExtension;

            XmlSerializer serializer = new XmlSerializer(typeof(LevelSave));
            Stream stream = File.Open( dest, FileMode.Create);
            serializer.Serialize(stream, level);
            stream.Close();
            
            Debug.Log("Saved level: "+dest);
        }

        public static void MoveLevel(string currentPath, string newPath)
        {
            string srcName = GetLevelPath() + currentPath + levelsExtension;
            string destName = GetLevelPath() + newPath + levelsExtension;
            
            // Both names are relative to the levels folder and get the extension added here;
            // File.Move throws if the destination already exists.
            File.Move (srcName, destName);
           
            Debug.Log("Moved level: "+srcName+ " > "+destName);  
        }


        public static LevelSave LoadLevel(string levelName)
        {
            return LoadLevel(levelName, false);
        }

        public static LevelSave LoadLevel(string levelName, bool avoidLaunchEvent)
        {
            // No extension is added here, because Resources paths leave it out, unlike the file
            // paths used when saving.
            string levelPath = GetLevelsFolder() + levelName;

            TextAsset ta = (TextAsset)Resources.Load(levelPath, typeof(TextAsset));
            if (ta == null)
            {
                Debug.LogWarning("Error loading level " + levelName);
                return null;
            }
            
            XmlSerializer serializer = new XmlSerializer(typeof(LevelSave));
            StringReader reader = new StringReader(ta.text);
            LevelSave level = serializer.Deserialize(reader) as LevelSave;
            
            // Rebuilds each wave's spawn-spline tangents right after deserializing, before the
            // level is returned.
            for (int i = 0; i < level.enemyStage.waves.Length; i++)
            {
                level.enemyStage.waves[i].enemySpawner.spawnSpline.UpdateTangents();
            }
            
            // Fires only in play mode and when avoidLaunchEvent is false; the one-argument
            // overload always passes false.
            if (Application.isPlaying && !avoidLaunchEvent)
            {
                s_loadLevelEvent.Dispatch();
            }
            
            return level;
        }
    }
}
