/*
 * Plain data holder with a single public name field and no XML mapping attributes.
 */
using UnityEngine;

public class GameUnitData
{
    public string name;
}
