/*
 * XML record with a single position string attribute that defaults to three zero components.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("quaternion")]
public class QuaternionData
{
    [XmlAttribute("position")]
    public string position = "0,0,0";
}
