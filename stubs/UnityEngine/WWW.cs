// Stand-in for Unity's WWW (UnityEngine, a host program not rebuilt here): only the URL unescaping the game calls.
namespace UnityEngine
{
	public static class WWW
	{
		public static string UnEscapeURL(string s)
		{
			return System.Uri.UnescapeDataString(s.Replace('+', ' '));
		}
	}
}
