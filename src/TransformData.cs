/*
 * Stores a position and a rotation as comma-separated string attributes for XML, and exposes them
 * as a Vector3 and a Quaternion. Each is parsed on first read and then cached. Setting either
 * property writes both the cached value and its string form, which keeps the two in step.
 */
using System.Xml;
using System.Xml.Serialization;

using UnityEngine;

[XmlRoot("transform")]
public class TransformData
{
    [XmlAttribute("position")]
    public string positionString = "0,0,0";
    private Vector3 _position;
    /// <summary>
    /// Once this is true, the getter returns _position and ignores positionString, so editing the
    /// string afterwards has no effect.
    /// </summary>
    private bool positionIsSet = false;

    [XmlAttribute("rotation")]
    public string rotationString = "0,0,0,0";
    private Quaternion _rotation;
    private bool quaternionIsSet = false;

    public Vector3 position
    {
        get
        {
            if (positionIsSet) return _position;
            // An empty or all-zero string returns Vector3.zero without caching, so that check runs
            // again on every read; any other string is parsed once.
            if (positionString == string.Empty || positionString == "0,0,0")
                return Vector3.zero;
            else
                _position = EString.GetVector3(positionString);
            positionIsSet = true;
            return _position;
        }
        set
        {
            _position = value;
            positionString = EVector3.ToMinString(_position);
            positionIsSet = true;
        }
    }

    public Quaternion rotation
    {
        get
        {
            if (quaternionIsSet) return _rotation;
            // An empty or all-zero string gives Quaternion.identity rather than the all-zero
            // quaternion the text spells out, and it is not cached.
            if (rotationString == string.Empty || rotationString == "0,0,0,0")
                return Quaternion.identity;
            else
                _rotation = EString.GetQuaternion(rotationString);
            quaternionIsSet = true;
            return _rotation;
        }
        set
        {
            _rotation = value;
            // Keeps rotationString in step so that the next serialization writes the assigned
            // rotation.
            rotationString = EQuaternion.ToMinString(_rotation);
            quaternionIsSet = true;
        }
    }
}
