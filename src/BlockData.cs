/*
 * XML-serializable block record: an integer type attribute, a transform element, and a list of
 * named option elements that starts out empty.
 */
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;

using UnityEngine;

[XmlRoot("block")]
public class BlockData
{
    [XmlAttribute("type")]
    public int type;

    [XmlElement("transform")]
    public TransformData transform;

    [XmlArray("options")]
    [XmlArrayItem("option")]
    public List<OptionData> options = new List<OptionData>();
}
