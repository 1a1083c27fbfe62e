using UnityEngine;

/// <summary>
/// Static readonly switches, all set to false.
/// </summary>
public static class GlobalDefines
{
	public static readonly bool forceConverseAlwaysAvailable = false;
	public static readonly bool debugDontUseUpJourneys = false;
	public static readonly bool testHash = false;

}
