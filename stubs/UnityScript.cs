// Stand-in for UnityScript's runtime (Boo.Lang.Runtime, UnityScript.Lang), which no registry serves: only the members that UnibillHelper calls.
using System;

namespace Boo.Lang.Runtime
{
	public static class RuntimeServices
	{
		public static object Coerce(object value, Type toType)
		{
			if (value == null || toType.IsInstanceOfType(value))
			{
				return value;
			}
			return Convert.ChangeType(value, toType);
		}

		public static bool ToBool(object value)
		{
			switch (value)
			{
				case null:
					return false;
				case bool flag:
					return flag;
				case string text:
					return text.Length > 0;
				case double or float or int or long:
					return Convert.ToDouble(value) != 0;
				default:
					return true;
			}
		}
	}
}

namespace UnityScript.Lang
{
	public static class UnityBuiltins
	{
		public static int parseInt(string value)
		{
			return int.Parse(value);
		}
	}
}
