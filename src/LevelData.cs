/*
 * Root of a saved level: id and name attributes, a door element, and the list of layers.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

[XmlRoot("level")]
public class LevelData
{
    [XmlAttribute("id")]
    public int id;

    [XmlAttribute("name")]
    public string name;

    [XmlElement("door")]
    public DoorData door;

    /// <summary>
    /// Unlike LayerData's lists, this one has no initializer, so a LevelData built in code has null
    /// layers until they are assigned.
    /// </summary>
    [XmlArray("layers")]
    [XmlArrayItem("layer")]
    public List<LayerData> layers;
}
