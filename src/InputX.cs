using UnityEngine;

/// <summary>
/// Keyboard helpers.
/// </summary>
public static class InputX
{
	/// <summary>
	/// The number key (1 to 9 on the top row) pressed this frame, or 0 when none is.
	/// </summary>
	public static int GetNumberKey()
	{
		for (int number = 1; number <= 9; number++)
		{
			if (Input.GetKeyDown(KeyCode.Alpha0 + number))
			{
				return number;
			}
		}
		return 0;
	}
}
