using System;

/// <summary>
/// A span of UTC time, set in the scene (Shapist.timeIntervalWhenItsAllFree); nothing reads it.
/// </summary>
[Serializable]
public class UTCInterval {
}
