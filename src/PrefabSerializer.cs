/*
 * Writes and reads a LevelData as XML in the project's Resources/Prefabs folder, naming each file
 * by the level's numeric id.
 */
using System.IO;
using System.Xml.Serialization;

using UnityEngine;

public class PrefabSerializer
{
    public static void SaveData(LevelData data)
    {
        XmlSerializer xml = new XmlSerializer(typeof(LevelData));
        using FileStream file = new FileStream(Application.dataPath + "/Resources/Prefabs/" + data.id + ".xml", FileMode.Create);

        xml.Serialize(file, data);
        
        file.Close();
    }

    public static LevelData LoadData(int id)
    {
        XmlSerializer xml = new XmlSerializer(typeof(LevelData));
        using FileStream file = new FileStream(Application.dataPath + "/Resources/Prefabs/" + id + ".xml", FileMode.Open);

        LevelData data = xml.Deserialize(file) as LevelData;

        file.Close();

        return data;
    }
}
