/*
 * Returns clipboard text by reading GUIUtility's static systemCopyBuffer property through
 * reflection, caching the PropertyInfo after the first successful lookup.
 */
using System.Reflection;
using UnityEngine;

[System.Serializable]
public class ClipboardHelper {
	[System.NonSerialized]
	private static PropertyInfo m_systemCopyBufferProperty = null;
	private static PropertyInfo GetSystemCopyBufferProperty()
	{
		if (m_systemCopyBufferProperty == null)
		{
			System.Type T = typeof(GUIUtility);
			m_systemCopyBufferProperty = T.GetProperty( "systemCopyBuffer", BindingFlags.NonPublic | BindingFlags.Static );
		}

		return m_systemCopyBufferProperty;
	}
	
	public static string GetClipBoardString()
	{
		PropertyInfo P = GetSystemCopyBufferProperty();

		// Returns an empty string when the property lookup found nothing.
		return P != null ? P.GetValue( null, null ).ToString() : string.Empty;
	}
}
