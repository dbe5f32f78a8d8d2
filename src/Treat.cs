/*
 * Base for treats, with empty virtual show, hide, install and uninstall hooks.
 */
using UnityEngine;

public class Treat : MonoBehaviour
{
	protected bool? isShown;
	
	public virtual void Show()
	{
	}
	
	public virtual void Hide()
	{	
	}
	
	public virtual void Install()
	{
	}

	public virtual void Uninstall()
	{
	}
}
