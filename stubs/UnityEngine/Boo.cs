// Stand-in for Boo's runtime (Boo.Lang.Runtime), which UnityScript-converted scripts import: the
// Coerce call that converts a value to a type. No registry serves it.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value)) return value;
			if (toType == typeof(string)) return value.ToString();
			return Convert.ChangeType(value, toType, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}

