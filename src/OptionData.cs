/*
 * Name and value pair, both stored as string XML attributes.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("option")]
public class OptionData
{
    [XmlAttribute("name")]
    public string name;

    [XmlAttribute("value")]
    public string value;
}
