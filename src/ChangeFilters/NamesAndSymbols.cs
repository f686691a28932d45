using System;
using System.Linq;
using System.Text;
using System.Windows;
using ixsato.SHARED;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Runtime;

using BELDAVIO;

namespace ChangeFilters
{
    public static class NamesAndSymbols
    {
        /// <summary>
        /// Keeps only ASCII letters, digits, dot and underscore; an empty result is possible when
        /// nothing qualifies.
        /// </summary>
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


        public static string GetBlockNameForInserting(BlockTable bt, string blockName)
        {
            string result;
            do
            {
                string name = RemoveSpecialCharacters(blockName);
                if (bt.Has(name))
                {
                   
                    // The existence check uses the sanitized name, but the split uses the raw
                    // name, so the numeric suffix must survive after the last underscore. A name
                    // with no underscore or a non-numeric tail is kept whole and numbered from 1.
                    string[] strarr = blockName.Split('_');
                    int lastInteger;
                    if (!int.TryParse(strarr[strarr.Count() - 1], out lastInteger))
                    {
                        strarr = new[] { blockName, "0" };
                        lastInteger = 0;
                    }
                    lastInteger++;
                    // Every segment but the counter is kept, so "Rack_Main_3" becomes
                    // "Rack_Main_4"; the loop repeats until the sanitized form is free, giving the
                    // caller the unsanitized name.
                    blockName = string.Join("_", strarr, 0, strarr.Length - 1) + "_" + lastInteger;
                    result = blockName;
                }
                else
                {
                    result = blockName;
                }

            } while (bt.Has(RemoveSpecialCharacters(blockName)));

            return result;
        }
        }
    }
