/*
 * XML layer record: an index attribute, one door-frame element, and tile and block lists wrapped
 * in tiles and blocks elements.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

[XmlRoot("layer")]
public class LayerData
{
    [XmlAttribute("index")]
    public int index;

    [XmlElement("doorFrame")]
    public DoorFrameData doorFrame;

    /// <summary>
    /// Initialized empty so that a new layer always has a list to iterate.
    /// </summary>
    [XmlArray("tiles")]
    [XmlArrayItem("tile")]
    public List<TileData> tiles = new List<TileData>();

    [XmlArray("blocks")]
    [XmlArrayItem("block")]
    public List<BlockData> blocks = new List<BlockData>();
}
