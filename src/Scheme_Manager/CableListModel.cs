/*
 * Builds the cable list from xdata stored on cable label MText entities in the active drawing.
 * getAllXdata turns each label's report xdata into one '|'-joined string, keeping the first label
 * per cable number. SetSourceToCableList splits those strings into CableListItem fields. It then
 * replaces type and length with values that GetXdataDictionary reads from two other xdata
 * applications, keyed by label text. Finally it marks cables that share an end in yellow and
 * returns them sorted by cable number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Scheme_Manager.CableList;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Scheme_Manager
{
    public static class CableListModel
    {
        public static ObservableCollection<CableListItem> SetSourceToCableList()
        {
            var dataString = getAllXdata();
            Dictionary<string, string> xdataCableType = GetXdataDictionary("BELDAVIOMarkCablesType");
            Dictionary<string, string> xdataCableLength = GetXdataDictionary("BELDAVIORoutes");
            ObservableCollection<CableListItem> SourceCollection = new ObservableCollection<CableListItem>();
            ObservableCollection<CableListItem> _SourceCollection = SourceCollection;

            for (int i = 0; i < dataString.Count; i++)
            {
                // The joined xdata strings hold more fields than the item uses, so two are dropped
                // before mapping. The second RemoveAt runs after the first has shifted the list,
                // so it removes original index 10, not 9. For example, 15 fields lose original
                // indices 4 and 10, which leaves indices 0–12. A string needs at least 11 fields,
                // or the second RemoveAt throws.
                string[] words = dataString.ElementAt(i).Split('|');
                int removeCondit = 4;
                int removeContact = 9;
                List<string> values = new List<string>(words);
                values.RemoveAt(removeCondit);
                values.RemoveAt(removeContact);
                words = values.ToArray();
                values.Clear();

                CableListItem cbl = new CableListItem();
                // Fields past index 12 are ignored, and properties for missing indices keep their
                // defaults.
                for (int j = 0; j < words.Count(); j++)
                {
                    if (j == 0) cbl.CableNumber = words[j];
                    if (j == 1) cbl.SysnameOut = words[j];
                    if (j == 2) cbl.ConnectorOut = words[j];
                    if (j == 3) cbl.PortOut = words[j];
                    if (j == 4) cbl.LocationOut = words[j];
                    if (j == 5) cbl.ModelOut = words[j];
                    if (j == 6) cbl.SysnameIn = words[j];
                    if (j == 7) cbl.ConnectorIn = words[j];
                    if (j == 8) cbl.PortIn = words[j];
                    if (j == 9) cbl.LocationIn = words[j];
                    if (j == 10) cbl.ModelIn = words[j];
                    if (j == 11) cbl.CableType = words[j];
                    if (j == 12) cbl.CableLength = words[j];
                }
                // A cable number with no matching label text throws KeyNotFoundException here.
                // That is caught, so the type parsed from the report string stays.
                try
                {
                    cbl.CableType = xdataCableType[cbl.CableNumber];
                }
                catch (Exception e) { }
                // Length falls back to the parsed value in the same way when no route label
                // matches.
                try
                {
                    cbl.CableLength = xdataCableLength[cbl.CableNumber];
                }
                catch (Exception e) { }
                SourceCollection.Add(cbl);

            }
            SourceCollection = _SourceCollection;

            // Counts every out and in end key across all cables together. If cable A's out end and
            // cable B's in end are both "SW1 P1 J1", that key reaches 2.
            Dictionary<string, int> dictOutPort = new Dictionary<string, int>();
            List<string> duplicatKey = new List<string>();

            foreach (var cbl in SourceCollection)
            {
                // Keys join system name, port and connector with spaces; an end whose three parts
                // are all blank is not counted.
                string outkeys = string.Format("{0} {1} {2}", cbl.SysnameOut, cbl.PortOut, cbl.ConnectorOut);
                string inkeys = string.Format("{0} {1} {2}", cbl.SysnameIn, cbl.PortIn, cbl.ConnectorIn);
                if (outkeys.Trim() != "")
                {
                    if (dictOutPort.ContainsKey(outkeys)) dictOutPort[outkeys] += 1;
                    else
                    {
                        dictOutPort.Add(outkeys, 1);
                    }
                }
                if (inkeys.Trim() != "")
                {
                    if (dictOutPort.ContainsKey(inkeys)) dictOutPort[inkeys] += 1;
                    else
                    {
                        dictOutPort.Add(inkeys, 1);
                    }
                }
            }

            // Keys seen more than once become the shared ends.
            foreach (KeyValuePair<string, int> pair in dictOutPort)
            {
                if (pair.Value > 1)
                {
                    duplicatKey.Add(pair.Key);
                }
            }

            foreach (var cbl in SourceCollection)
            {
                // These keys must be built exactly as in the counting loop, or the lookups miss.
                string outkeys = string.Format("{0} {1} {2}", cbl.SysnameOut, cbl.PortOut, cbl.ConnectorOut);
                string inkeys = string.Format("{0} {1} {2}", cbl.SysnameIn, cbl.PortIn, cbl.ConnectorIn);
                // A cable is yellow if either of its ends is shared.
                if (duplicatKey.Contains(outkeys) || duplicatKey.Contains(inkeys)) cbl.CableColor = "Yellow";
            }

            // OrderBy compares the numbers as strings, so "10" sorts before "2".
            ObservableCollection<CableListItem> newSourceCollection = 
                new ObservableCollection<CableListItem>(SourceCollection.OrderBy(x => x.CableNumber));

            ObservableCollection<CableListItem> _newSourceCollection = newSourceCollection;

            return _newSourceCollection;
        }

        /// <summary>
        /// Returns the cable labels' texts mapped to the first xdata value of the given application.
        /// </summary>

        static Dictionary<string, string> GetXdataDictionary(string appName)
        {
            // Maps each label's text to the second entry of its xdata for appName. The first entry
            // is the registered application name. When several labels have the same text, the
            // first one read wins.
            Dictionary<string, string> xdict = new Dictionary<string, string>();
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database currentDB = doc.Database;
            Editor Ed = doc.Editor;

            List<ObjectId> colLab = CableLinesMethods.GetAllCableLabels(appName);

            using (OpenCloseTransaction transaction = doc.TransactionManager.StartOpenCloseTransaction())
            {
                // Registers appName in the RegAppTable if it is absent. The table is upgraded to
                // write only in that case.
                RegAppTable rat = (RegAppTable)transaction.GetObject(currentDB.RegAppTableId, OpenMode.ForRead);
                if (!rat.Has(appName))
                {
                    using (RegAppTableRecord ratr = new RegAppTableRecord())
                    {
                        ratr.Name = appName;
                        rat.UpgradeOpen();
                        rat.Add(ratr);
                        transaction.AddNewlyCreatedDBObject(ratr, true);
                    }
                }
                BlockTable blockTable = (BlockTable)transaction.GetObject(currentDB.BlockTableId, OpenMode.ForRead);
                BlockTableRecord btr_space = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                foreach (ObjectId mtextId in colLab)
                {
                    // Every label returned for appName must carry xdata for it, because AsArray is
                    // called on the result without a null check.
                    MText mt = (MText)transaction.GetObject(mtextId, OpenMode.ForRead);
                    ResultBuffer xdata = mt.GetXDataForApplication(appName);
                    if (!xdict.ContainsKey(mt.Contents))
                    {
                        xdict.Add(mt.Contents, xdata.AsArray()[1].Value.ToString());
                    }
                }
                // The commit keeps any newly added RegAppTableRecord in the drawing.
                transaction.Commit();
            }

            return xdict;
        }

        public static List<string> getAllXdata()
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Database currentDB = doc.Database;
            Editor Ed = doc.Editor;
            HostApplicationServices _hsp = HostApplicationServices.Current;


            List<string> allData = new List<string>();
            List<string> dataStr = new List<string>();
            dataStr.Clear();

            string appName = "BELDAVIOMarkCablesReport";
            List<ObjectId> colLab = CableLinesMethods.GetAllCableLabels("BELDAVIOMarkCablesReport");
            // Tracks cable numbers already read, so later labels with the same number are dropped.
            List<string> cableNumbers = new List<string>();

            using (OpenCloseTransaction transaction = doc.TransactionManager.StartOpenCloseTransaction())
            {
                BlockTable blockTable = (BlockTable)transaction.GetObject(currentDB.BlockTableId, OpenMode.ForRead);
                BlockTableRecord btr_space = (BlockTableRecord)transaction.GetObject(blockTable[BlockTableRecord.ModelSpace], OpenMode.ForRead);

                foreach (ObjectId mtextId in colLab)
                {
                    Entity ent = (Entity)transaction.GetObject(mtextId, OpenMode.ForRead);
                    ResultBuffer xdata = ent.GetXDataForApplication(appName);
                    // Labels without report xdata are skipped.
                    if (xdata != null)
                    {
                        string dts = "";
                        bool skipDuplicate = false;
                        // Entry 0 is the application name. Entries 1–3 are the cable number and
                        // two data strings, and later entries are ignored. A string is added only
                        // when entry 3 is reached, so xdata with fewer than four entries adds
                        // nothing. The entries are cast to string, so each must hold text.
                        for (int i = 0; i < xdata.AsArray().Length; i++)
                        {
                            if (i == 0) continue;
                            if (i == 1)
                            {
                                // A repeated number sets skipDuplicate, and entries 2 and 3 are
                                // then skipped. Only the first label in the order returned counts.
                                if (cableNumbers.Contains((string)xdata.AsArray()[1].Value))
                                    { skipDuplicate = true; continue; }
                                else cableNumbers.Add((string)xdata.AsArray()[1].Value);
                                dts += (string)xdata.AsArray()[1].Value + "|";
                            }
                            if (i == 2) { if (skipDuplicate) continue; dts += (string)xdata.AsArray()[2].Value + "|"; }
                            if (i == 3) { if (skipDuplicate) continue; dts += (string)xdata.AsArray()[3].Value; dataStr.Add(dts); dts = ""; }
                        }
                    }
                }
                cableNumbers.Clear();
            }
            return dataStr;
        }
    }
}
