/*
 * Holds plain data classes for devices, connectors, software and hardware options and a
 * replacement record, plus the NamesAndSymbols helpers. RemoveSpecialCharacters reduces a name to
 * ASCII letters, digits, '.' and '_'. GetBlockNameForInserting uses the cleaned form to find a
 * block name that the block table does not yet have.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;
using Bricscad.PlottingServices;

namespace Scheme_Manager.BELDAVIOLight.Additional
{
    /// <summary>
    /// SQLite.GetDeviceInfo fills most of these fields from one database row. Power holds the
    /// parsed number, and any text that fails to parse gives 0.
    /// </summary>
    public class Device
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Sysname { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public double Power { get; set; }
        public string PowerString { get; set; }
        public string SoftOptions { get; set; }
        public List<string> SoftOptionsList { get; set; }
        public string BlockForm { get; set; }
        public string HardOptions { get; set; }
        public List<string> HardOptionsList { get; set; }
        public string FullName { get; set; }
        public string BlockName { get; set; }
        public string User { get; set; }
        public string Location { get; set; }
        public string IP { get; set; }
        public string Comment { get; set; }

        public int NumberOfDevicesMoreThanOneHO { get; set; }
        public int NumberOfDevicesMoreThanOneSO { get; set; }

        public Device()
        {
        }
    }

    public class Connector
    {
        public string Layer { get; set; }
        public string Quantity { get; set; }
        public string ConnectorInfo { get; set; }
        public string Description { get; set; }
    }

    public class SoftOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OptName { get; set; }
        public string Comment { get; set; }
    }

    public class HardOption
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OptName { get; set; }
        public string Comment { get; set; }
        public string INs { get; set; }
        public string OUTs { get; set; }
        public string Power { get; set; }
    }

    public class SIforReplace
    {
        public string siSysname;
        public string siLocation;
        public string siIP;
        
        public List<ObjectId> ids;
        public Dictionary<ObjectId, string> siDic;
    }

    public static class NamesAndSymbols
    {
        /// <summary>
        /// Keeps only ASCII letters, digits, '.' and '_'. For example, "AB-12 x" becomes "AB12x". A
        /// null argument throws.
        /// </summary>
        public static string RemoveSpecialCharacters(string str)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in str)
            {
                if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '.') || c == '_')
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Each lookup uses the cleaned name, but the loop edits and returns the uncleaned
        /// blockName. For example, if "AB12" exists, "AB 12" becomes "AB 12_1". If "AB12_1" also
        /// exists, it then becomes "AB 12_2", and so on until the cleaned form is free. A name that
        /// is already free is returned unchanged.
        /// </summary>
        public static string GetBlockNameForInserting(BlockTable bt, string blockName)
        {
            string name;

            do
            {
                string cleanedBlockName = RemoveSpecialCharacters(blockName);

                if (bt.Has(cleanedBlockName))
                {
                    // Only the text before the first '_' is kept as the base, so "A_B_3" becomes
                    // "A_4". A name whose last part is not a number is kept whole and numbered
                    // from 1.
                    string[] SplittedString = blockName.Split('_');
                    int blockNumber;
                    if (!int.TryParse(SplittedString[SplittedString.Count() - 1], out blockNumber))
                    {
                        SplittedString = new[] { blockName };
                        blockNumber = 0;
                    }
                    blockNumber++;
                    blockName = SplittedString[0] + "_" + blockNumber.ToString();


                    name = blockName;
                }
                else name = blockName;
            }
            while (bt.Has(RemoveSpecialCharacters(blockName)));

            return name;
        }
    }
}
