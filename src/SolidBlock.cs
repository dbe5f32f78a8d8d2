/*
 * An immovable block saved as type 1, whose invisibility hides its child mesh object. Setup runs
 * once, from Start or from the first assignment to isInvisible.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
public class SolidBlock : BasicBlock
{
	#region Fields
	
	public bool isInvisibleOnStart;
	
	private bool _isInvisible = false;
	
	private bool _isInitialized = false;
	private MeshFilter meshFilter;
	
	#endregion
	
	#region Properties
	
	override public int SerializationType {
		get {
			return 1;
		}
	}
	
	public bool isInvisible
	{
		set {
			_isInvisible = value;
			
			// Initialize runs first so that meshFilter is found even when this is set before
			// Start.
			Initialize();
			
			meshFilter.gameObject.SetActive(!_isInvisible);
		}
		get {
			return _isInvisible;
		}
	}
	
	#endregion
	
	#region MonoBehaviour
	
	private void Start()
	{
		Initialize();
		
		isInvisible = isInvisibleOnStart;
	}
	
	private void Initialize()
	{
		if (_isInitialized) {
			return;
		}
		_isInitialized = true;
		
		// The first MeshFilter on this object or its children is passed to the MS_Solid setup.
		meshFilter = (gameObject.GetComponentInChildren(typeof(MeshFilter)) as MeshFilter);
		
		MS_Solid solid = GetComponent<MS_Solid>();
		solid.isMovable = false;
		solid.Initialize(meshFilter);
	}
	
	#endregion
}
