/*
 * Keeps only ASCII letters, digits, dots and underscores, so "Rack #1-A.b" becomes "Rack1A.b" and
 * an empty string stays empty.
 */
using System.Linq;
using System.Text;

namespace DrawRack
{
    public static class NamesAndSymbols
    {
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || c == '.' || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
