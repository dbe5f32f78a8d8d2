/*
 * Orients a corner indicator from the state of three corner handlers: its parent, an adjacent
 * neighbour and a diagonal neighbour. They are checked in that order, and the first active one
 * decides. Initialize must run first. It takes the parent handler from the transform's parent and
 * remembers the starting rotation, which UpdateIndicator restores on every call before it applies
 * any turn.
 */
using UnityEngine;
using System;

public class TriangleIndicator : MonoBehaviour {

    protected Quaternion initialRotation;
    protected bool isInitialized;

    public TriangleIndicator adjacentIndicator;

    public CornerModificationHandler parentHandler; 
    public CornerModificationHandler handlerNeighbour;
    public CornerModificationHandler diagonalHandlerNeighbour;

    public bool isSettingDiagonalWhenTriangle;
    public float xRotationForDiagonalPosition;

	
    public void Initialize()
    {
        parentHandler = transform.parent.GetComponent<CornerModificationHandler>();

        initialRotation = transform.rotation;
        isInitialized = true;
    }

	public void UpdateIndicator ()
    {
		if(!isInitialized) return;

        gameObject.SetActive(true);

        transform.rotation = initialRotation;

        if (parentHandler != null && parentHandler.IsActive)
        {
            // The indicator is hidden once the parent handler is within 0.16 of its start in
            // distanceToInitPosAlpha. Above that it stays shown at the start rotation.
            if (parentHandler.distanceToInitPosAlpha < 0.16f)
            {
                gameObject.SetActive(false);
                
            }



            return;
        }
        
        if(handlerNeighbour !=  null && handlerNeighbour.IsActive)
        {
            if (handlerNeighbour.distanceToInitPosAlpha < 1)
            {
                // dir sets the sense of the turn. A corner or direction not matched below keeps 1.
                int dir = 1;


                Vector3 neighbourHandlerDir = handlerNeighbour.initPointLocalPosition - parentHandler.initPointLocalPosition;
                neighbourHandlerDir.Normalize();

                // Only the x and z of the corner's start position are compared, against the four
                // corners (0,0), (0,2), (2,2) and (2,0). Example: at (0,0) a neighbour lying
                // forward gives 1 and one lying right gives -1. Each corner does the same with the
                // neighbour next around the square.
                Vector3 pointPosition = ( new Vector3(parentHandler.initPointLocalPosition.x, 0,parentHandler.initPointLocalPosition.z));
                
                if (pointPosition== Vector3.zero)
                {
                    if (neighbourHandlerDir == Vector3.forward)
                    {
                        dir = 1;
                    }
                    else if (neighbourHandlerDir == Vector3.right)
                    {
                        dir = -1;
                    }
                }
                else if (pointPosition ==  new Vector3(0, 0, 2))
                {
                    if (neighbourHandlerDir == Vector3.right)
                    {
                        dir = 1;
                    }
                    else if (neighbourHandlerDir == Vector3.back)
                    {
                        dir = -1;
                    }
                }
				else if (pointPosition ==  new Vector3(2, 0, 2))
				{
					if (neighbourHandlerDir == Vector3.back)
					{
						dir = 1;
					}
					else if (neighbourHandlerDir == Vector3.left)
					{
						dir = -1;
					}
				}
				else if (pointPosition ==  new Vector3(2, 0, 0))
				{
					if (neighbourHandlerDir == Vector3.left)
					{
						dir = 1;
					}
					else if (neighbourHandlerDir == Vector3.forward)
					{
						dir = -1;
					}
				}

                gameObject.SetActive(true);

                float start = initialRotation.eulerAngles.y;
                // As the neighbour leaves its start, its alpha falls from 1 to 0, and the
                // indicator eases from its start yaw to 180 degrees beyond it in the direction
                // dir.
                var y = LeanTween.easeOutCirc(start, start + 180*dir, 1 - handlerNeighbour.distanceToInitPosAlpha);
                transform.eulerAngles = new Vector3(transform.eulerAngles.x, y, transform.eulerAngles.z);
                
            }
            else
            {
                // A neighbour whose alpha is 1 or more leaves the indicator at its start rotation.
                gameObject.SetActive(true);
            }
            
            return;
        }

        if(diagonalHandlerNeighbour != null && diagonalHandlerNeighbour.IsActive)
        {
            if (diagonalHandlerNeighbour.distanceToInitPosAlpha < 1)
            {
                if (!isSettingDiagonalWhenTriangle)
                {
                    gameObject.SetActive(true);
                    // The yaw eases from 180 short of xRotationForDiagonalPosition up to that
                    // value as the diagonal handler leaves its start. With
                    // isSettingDiagonalWhenTriangle set, the yaw jumps straight to that value.
                    var y = LeanTween.easeOutCirc(xRotationForDiagonalPosition-180, xRotationForDiagonalPosition, 1 - diagonalHandlerNeighbour.distanceToInitPosAlpha);
                    transform.eulerAngles = new Vector3(transform.eulerAngles.x, y, transform.eulerAngles.z);
                }
                else {
                    gameObject.SetActive(true);
                    transform.eulerAngles = new Vector3(transform.eulerAngles.x, xRotationForDiagonalPosition, transform.eulerAngles.z);
                }

            }

            // A diagonal handler whose alpha is 1 or more leaves the indicator at its start
            // rotation.
            return;
        }

    }
}
