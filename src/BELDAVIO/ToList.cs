/*
 * Static, process-wide list of strings. setList always appends, setList_no_double appends only
 * unseen values, and purgeList empties the list. getList returns the live list itself, not a copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELDAVIO
{
    static class ToList
    {
        private static List<String> list_hard_options = new List<String>();
        public static void setList(String fullname)
        {
            list_hard_options.Add(fullname);
        }

        public static List<String> getList()
        {
            return list_hard_options;
        }

        public static void purgeList()
        {
            list_hard_options.RemoveRange(0, list_hard_options.Count());
        }


        public static void setList_no_double(String fullname)
        {
            // Contains uses default string equality, which is ordinal and case-sensitive.
            if (list_hard_options.Contains(fullname) == false)
            {
                list_hard_options.Add(fullname);
            }
        }   
    }
}
