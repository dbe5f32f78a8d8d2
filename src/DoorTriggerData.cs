/*
 * XML door-trigger record that holds only a transform element.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("doorTrigger")]
public class DoorTriggerData
{
    [XmlElement("transform")]
    public TransformData transform;
}
