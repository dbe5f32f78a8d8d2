/*
 * XML tile record: pool name and color as string attributes, a transform element, and an options
 * list that, unlike BlockData's, has no initializer.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

[XmlRoot("tile")]
public class TileData
{
    [XmlAttribute("poolName")]
    public string poolName;

    [XmlAttribute("color")]
    public string color;

    [XmlElement("transform")]
    public TransformData transform;

    [XmlArray("options")]
    [XmlArrayItem("option")]
    public List<OptionData> options;
}
