/*
 * XML door-frame record with a type attribute and a transform element.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("doorFrame")]
public class DoorFrameData
{
    [XmlAttribute("type")]
    public int type;

    [XmlElement("transform")]
    public TransformData transform;
}
