namespace de.selvovio.aurelio.labM.client.util
{
	/// <summary>
	/// String helpers for building the model's ToString and Description texts.
	/// </summary>
	public static class StringUtil
	{
		/// <summary>
		/// Appends the value to the string, separated by a space.
		/// </summary>
		public static string Append(this string s, object value)
		{
			return Append(s, value, null);
		}

		/// <summary>
		/// Appends the prefix and the value to the string, separated by a space when the string is
		/// not empty. A null value leaves the string unchanged, so unset properties add nothing;
		/// a null prefix adds none. Example: "(Socket".Append(18001, "Port=") gives
		/// "(Socket Port=18001", "".Append("x", null) gives "x".
		/// </summary>
		public static string Append(this string s, object value, string prefix)
		{
			if (value == null)
			{
				return s;
			}
			if (s == null)
			{
				s = "";
			}
			if (s.Length > 0)
			{
				s += " ";
			}
			return s + prefix + value;
		}
	}
}
