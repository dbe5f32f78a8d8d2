/*
 * Saves a LevelData tree as XML into the project's Resources level folder and loads it back
 * through Resources.Load as a text asset. Both directions use an XmlSerializer over LevelData, so
 * the attributes on LevelData and its nested types decide the file layout. Loading returns null
 * with a warning when the asset is missing or does not deserialize to a LevelData.
 */
using System.IO;
using System.Xml.Serialization;

using UnityEngine;

public class LevelSerializer
{
    public static void SaveData(LevelData levelData)
    {
        XmlSerializer xml = new XmlSerializer(typeof(LevelData));

        // The file lands under Application.dataPath in Resources/Levels/Data and is named after
        // levelData.name, so LoadData can find it by that same name.
        using (TextWriter writer = new StreamWriter(Application.dataPath + "/Resources/Levels/Data/" + levelData.name + ".xml"))
        {
            xml.Serialize(writer, levelData);
        }
    }

    public static LevelData LoadData(string name)
    {
        // Resources paths are relative to a Resources folder and leave out the file extension,
        // which matches where SaveData writes.
        string loadFilePath = "Levels/Data/" + name;

        TextAsset textAsset = Resources.Load(loadFilePath) as TextAsset;

        if (textAsset == null)
        {
            Debug.LogWarning("File not found in a following path: " + loadFilePath);
            return null;
        }

        XmlSerializer xml = new XmlSerializer(typeof(LevelData));

        LevelData loadedData = null;

        using (TextReader reader = new StringReader(textAsset.text))
        {
            // The as cast yields null when the root object is not a LevelData; a malformed
            // document throws from Deserialize instead.
            loadedData = xml.Deserialize(reader) as LevelData;
        }

        if (loadedData == null)
        {
            Debug.LogWarning("Not able to serialize a file in a following path: " + loadFilePath);
            return null;
        }

        // Reading each position and rotation makes TransformData parse and cache them now. The
        // door and layers must be present here, or this throws.
        Vector3 position = loadedData.door.transform.position;
        Quaternion rotation = loadedData.door.transform.rotation;
        foreach (LayerData layer in loadedData.layers)
        {
            foreach (var tile in layer.tiles)
            {
                position = tile.transform.position;
                rotation = tile.transform.rotation;
            }

            foreach (var block in layer.blocks)
            {
                position = block.transform.position;
                rotation = block.transform.rotation;
            }
        }

        return loadedData;
    }
}
