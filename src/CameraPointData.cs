/*
 * XML record for a camera point that holds only a transform element.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("cameraPoint")]
public class CameraPointData
{
    [XmlElement("transform")]
    public TransformData transform;
}
