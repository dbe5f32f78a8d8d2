using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Block with one renderer per face, shown or hidden by side name or by direction.
/// </summary>
public class BasicBlock : MonoBehaviour
{
	public MeshRenderer left;
    public MeshRenderer front;
    public MeshRenderer right;
    public MeshRenderer back;
    public MeshRenderer up;
    public MeshRenderer down;

    private List <MeshRenderer> polygonsRenderers = new List<MeshRenderer>();
    
    /// <summary>
    /// Override to change its serialization type when being saved.
    /// 0 = Block
    /// 1 = Board
    /// </summary>
    public virtual int SerializationType {
        get {
            return 0; 
        }
    }
   
    /// <summary>
    /// Gets the sides.
    /// </summary>
    /// <returns>The sides.</returns>
    public Dictionary <string, MeshRenderer> GetSides ()
    {
        // Built fresh on every call; keys are the lowercase side names.
        Dictionary <string, MeshRenderer>dict = new Dictionary<string, MeshRenderer>();
        dict.Add("left",left);
        dict.Add("right",right);
        dict.Add("front",front);
        dict.Add("back",back);
        dict.Add("up",up);
        dict.Add("down",down);
        return dict;
    }

    /// <summary>
    /// Sets the side.
    /// </summary>
    /// <param name="name">Name.</param>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetSide (string name, bool value)
    {
        MeshRenderer meshRenderer;
        // Unknown names and unassigned sides are ignored.
        GetSides().TryGetValue (name, out meshRenderer);
        if (meshRenderer != null) {
            // This toggles only the renderer, while SetPolygonRenderer toggles the whole face
            // GameObject.
            meshRenderer.enabled = value;
        }
    }

    /// <summary>
    /// Gets the polygon renderers.
    /// </summary>
    /// <returns>The polygon renderers.</returns>
    public List <MeshRenderer> GetPolygonRenderers ()
    {
        // The cache is never filled here, so the lookup runs on every call.
        if (polygonsRenderers.Count > 0) {
            return polygonsRenderers;
        }
        List <MeshRenderer> renderers = new List<MeshRenderer>();
        // Only directions that have an assigned renderer are included; an unassigned face is
        // skipped.
        foreach (World.Direction direction in System.Enum.GetValues(typeof(World.Direction))) {
            MeshRenderer meshRenderer = GetPolygonRenderer(direction);
            if (meshRenderer != null){
                renderers.Add (meshRenderer);
            }
        }
        return renderers;
    }

    /// <summary>
    /// Gets the polygon renderer.
    /// </summary>
    /// <returns>The polygon renderer.</returns>
    /// <param name="localDirection">Local direction.</param>
    public MeshRenderer GetPolygonRenderer (World.Direction localDirection)
    {
        MeshRenderer renderer = null;
        // Any direction outside the six faces gives null.
        switch (localDirection) {
            case World.Direction.Left:renderer = left;break;
            case World.Direction.Front:renderer = front;break;
            case World.Direction.Right:renderer = right;break;
            case World.Direction.Back:renderer = back;break;
            case World.Direction.Up:renderer = up;break;
            case World.Direction.Down:renderer = down;break;         
        }
        return renderer;
    }

    /// <summary>
    /// Sets the polygon renderer.
    /// </summary>
    /// <param name="localDirection">Local direction.</param>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetPolygonRenderer (World.Direction localDirection, bool value)
    {
        MeshRenderer rendererToBeShown = GetPolygonRenderer(localDirection);
        SetPolygonRenderer (rendererToBeShown, value);
    }
    
    /// <summary>
    /// Sets the polygon renderer.
    /// </summary>
    /// <param name="meshRenderer">Mesh renderer.</param>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetPolygonRenderer (MeshRenderer meshRenderer, bool value)
    {
        if (meshRenderer == null) {
            Debug.LogWarning("Trying to set an undefined meshRenderer's gameObject.");
            return;
        }
        // Hides the face object itself, including its children, rather than only the renderer.
        meshRenderer.gameObject.SetActive (value);
    }

    /// <summary>
    /// Sets all body mesh.
    /// </summary>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetAllBodyMesh (bool value)
    {
	}
}
