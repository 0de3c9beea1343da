/*
 * Stores and reads ordered lists of level names as XML. SaveLevelList writes a list to a
 * levelList.txt file under the level folder for a given mode. LoadLevelList reads a list back from
 * a text asset in Resources, using the demo folder when the build's content is Demo.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using flatHeroes;

public class LevelListSave : List<string>
{
}

public class SaveLoadLevelList
{
    public static void SaveLevelList(string mode, LevelListSave levelList)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(LevelListSave));
        // FileMode.Create overwrites an existing list file, and the mode folder must already exist
        // or File.Open throws.
        Stream stream = File.Open(SaveLoadLevel.GetLevelPath() + mode + "/levelList.txt", FileMode.Create);
        serializer.Serialize(stream, levelList);
        stream.Close();
    }
    
    public static LevelListSave LoadLevelList(string listName)
    {
        string levelsFolderName = "levels";
        if (Publishing.Get().content == Publishing.Content.Demo)
        {
            levelsFolderName = "demoLevels";
        }
       
        // No extension is given because Resources.Load paths leave it out.
        TextAsset ta = (TextAsset) Resources.Load( levelsFolderName+"/"+listName, typeof(TextAsset));
        if (ta != null)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(LevelListSave));
            StringReader reader = new StringReader(ta.text);
            LevelListSave list = serializer.Deserialize(reader) as LevelListSave;
            
            return list;
        }
        
        // Null means no text asset exists at that path, so callers must check the result.
        return null;
    }
}
