/*
 * XML door record; unlike the block, its type is written as a child element rather than an
 * attribute.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("door")]
public class DoorData
{
    [XmlElement("type")]
    public int type;

    [XmlElement("transform")]
    public TransformData transform;
}
