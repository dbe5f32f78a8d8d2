using UnityEngine;

/// <summary>
/// The game's name for Stool.SingletonMonoBehaviour: the one T of the scene, found there on first
/// use and never created.
/// </summary>
public class Singleton<T> : Stool.SingletonMonoBehaviour<T> where T : MonoBehaviour {
}
