/*
 * Lays out a chapter along the negative z axis from its own position. The avatar sits at the head,
 * levels start spaceBetweenAvatar behind it, and the bottom lies levels.Count times
 * distanceBetweenLevels behind the head, plus bottomMargin unless this is the last chapter of
 * Shapist.levelManager. Construct shows the avatar and places each level; Deconstruct hides the
 * avatar.
 */
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class Chapter : MonoBehaviour
{
    public ChapterAvatar avatar;
    public float distanceBetweenLevels = 11;
    public float spaceBetweenAvatar = 15;
    public float bottomMargin = 20;
    [HideInInspector]
    public List <Level> levels = new List<Level>();

    public Vector3 headPosition {
        get {
            return transform.position; 
        }
    }

    public Vector3 firstLevelPosition {
        get { 
            if (avatar == null) {
                return headPosition;
            }
            return headPosition + Vector3.back * spaceBetweenAvatar;
        }
    }

    public Vector3 bottomPosition {
        get {
            // For example, with 4 levels 11 units apart, the bottom is 44 units back for the last
            // chapter and 64 for the others with the default margin of 20.
            if (Shapist.levelManager != null && this == Shapist.levelManager.chapters[Shapist.levelManager.chapters.Count -1]) { 
                return headPosition + Vector3.back * levels.Count * distanceBetweenLevels;
            }
            return headPosition + Vector3.back * levels.Count * distanceBetweenLevels + Vector3.back * bottomMargin;
        }
    }
	
    public void AvatarSetActive (bool value)
    {
        if (avatar == null) {
            return;
        }
        avatar.gameObject.SetActive (value);
        // Resets state and scale even when hiding, so an avatar left as a planet comes back at its
        // recorded scale.
        avatar.ResetToDefault();
        if (value) {
            avatar.transform.position = headPosition; 
        }
    }
    
    public void Construct (Level exceptLevel = null)
    {
        AvatarSetActive(true);
        foreach (Level lvl in levels) {
            // The excepted level is skipped and keeps whatever placement it already has.
            if (lvl == exceptLevel) {
                continue;
            }
            lvl.SetInChapter();
        }
        
    }

    public void Deconstruct ()
    {
        AvatarSetActive(false);
    }

}
