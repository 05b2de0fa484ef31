using System;

namespace Belvatix
{
    static class SpStringAux
    {
        /// <summary>The value of a parameter in a web page's parameter string ("a=1&amp;b=2"), or an empty string.</summary>
        public static string ParseWebStringParam(string paramStr, string paramName)
        {
            if (string.IsNullOrEmpty(paramStr))
            {
                return string.Empty;
            }
            foreach (string pair in paramStr.TrimStart('?').Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && pair.Substring(0, eq) == paramName)
                {
                    return Uri.UnescapeDataString(pair.Substring(eq + 1));
                }
            }
            return string.Empty;
        }
    }
}
