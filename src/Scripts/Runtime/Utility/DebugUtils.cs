/*
 * Wraps log text in a rich-text color tag chosen by DebugIdentifier, e.g. PLAYER_DATA gives
 * <color=#42f450>text</color>.
 */
using System.Collections.Generic;
using UnityEngine;

public static class DebugUtils
{
	public static string GetColorCodedMessage(DebugIdentifier debugIdentifier, string originalMessage)
	{
		// An identifier missing from the table logs a warning, and the message is returned
		// uncolored.
		if (_debugColorLookup.ContainsKey(debugIdentifier))
		{
			return string.Format("<color={0}>{1}</color>", _debugColorLookup[debugIdentifier], originalMessage);
		}

		Debug.LogWarning("Unable to Color code debug message with ID " + debugIdentifier);
		return originalMessage;
	}

	// Colors for debug messages
	private static Dictionary<DebugIdentifier, string> _debugColorLookup = new Dictionary<DebugIdentifier, string>
	{
		{ DebugIdentifier.LEVEL_INSTANCE, "#fc7202" },
		{ DebugIdentifier.MESSAGING_SYSTEM, "#d507e5" },
		{ DebugIdentifier.PLAYER_DATA, "#42f450" },
		{ DebugIdentifier.NPC_SYSTEM, "#22ccff" },
	};
}
