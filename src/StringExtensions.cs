namespace Calranex.UnityConnection.ClientWebRedirector
{
	public static class StringExtensions
	{
		/// <summary>
		/// The string as a long - 0 if it is not a number
		/// </summary>
		public static long ToLong(this string pValue)
		{
			long oRet;
			return long.TryParse(pValue, out oRet) ? oRet : 0;
		}

		/// <summary>
		/// The string up to the first occurrence of the token - the whole string if the token is not there
		/// </summary>
		public static string TrimFromTokenToEndOfString(this string pValue, string pToken)
		{
			int oIndex = pValue.IndexOf(pToken, System.StringComparison.Ordinal);
			return oIndex < 0 ? pValue : pValue.Substring(0, oIndex);
		}
	}
}
