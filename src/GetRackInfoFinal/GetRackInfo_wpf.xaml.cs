/*
 * Lists the rack and chassis names found in the active BricsCAD drawing. For a chosen rack or
 * chassis, it builds a four-column table of that unit's devices, which the user drags into model
 * space. The constructor reads the RACKNAME and FRAMENAME attributes of every block reference into
 * the two list boxes. A button click collects every block reference id, and DistinctBR keeps those
 * whose LOCATION starts with the chosen name, one per device name; SortListOfDevice or
 * SortListOfCards then orders them by unit or by row and slot. attrBR copies a block's attributes
 * into static string fields, which the callers reset before each call and read right after, so
 * that reset-call-read order must be kept.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GetRackInfoFinal
{
    /// <summary>
    /// Interaction logic for GetRackInfo_wpf.xaml
    /// </summary>
    public partial class GetRackInfo_wpf : Window
    {
        //create list of BlockReferences
        List<Teigha.DatabaseServices.BlockReference> SelectedBR = new List<Teigha.DatabaseServices.BlockReference>();
        //create the system name
        static string Sysname;
        //create the full model
        static string FullModel;
        //create the termination type
        static string TermType = "";
        //create the real list of Systemnames
        List<string> Sysnames = new List<string>();
        //create the real list of position
        List<string> Position = new List<string>();
        //create the real list of fullmodel
        List<string> Full_Model = new List<string>();
        //create the real list of systemnames
        List<string> System_names = new List<string>();
        //create the real list for quantity
        List<string> Quantity = new List<string>();
        //create the list of racks
        List<string> RackList = new List<string>();
        //creates the list of chassis
        List<string> ChassisList = new List<string>();
        //create the hardoptions list
        List<string> HardOptions = new List<string>();
        //create the options list
        List<string> Options = new List<string>();
        //create the power
        static string Power;
        //create the location
        static string Location;
        //create the Rackname
        static string Rackname;
        //create the RackSize
        static string RackSize;
        //create the Patchname
        static string Patchname;
        //create the Patchsize
        static string Patchsize;
        //create the list of Connectors from Pathcpanels
        List<string> List_Of_Connectors = new List<string>();
        //create the Connectornums
        List<string> List_Of_Connectors_Num = new List<string>();
        //create the calced Connectors Num
        List<Int32> Connectors_Num = new List<Int32>();
        //create the list for distinct objectId's
        List<Teigha.DatabaseServices.ObjectId> DistinctedBR_ID = new List<Teigha.DatabaseServices.ObjectId>();
        //create the list for selected br object Ids
        List<Teigha.DatabaseServices.ObjectId> SelectedBR_ID = new List<Teigha.DatabaseServices.ObjectId>();
        //create the termname
        static string Termname;
        //create the TerminationSize
        static string Termsize;
        //create the patch type
        static string PatchType;
        //create the ipaddress
        static string IP_addr;
        //create the Width of the rack
        static string WidthOfRack = "";
        //create the Depth of the rack
        static string DepthOfRack;
        //create the User
        static string User;
        //create CardLocation class
        class CardLocation
        {
            /// <summary>
            /// The LOCATION text that the sort methods order by; the matching block id is carried
            /// alongside, so the sorted result can be returned as ids.
            /// </summary>
            public string Location { get; set; }
            /// <summary>
            /// Id of the block reference whose LOCATION attribute gave Location.
            /// </summary>
            public Teigha.DatabaseServices.ObjectId Obj { get; set; }
        }

        /// <summary>
        /// Builds the window, fills both list boxes from the drawing, and starts with the rack
        /// button disabled until SetButton sees a selection.
        /// </summary>
        public GetRackInfo_wpf()
        {
            InitializeComponent();
            // Kept disabled here because GetRackInfo_Click reads ListOfRacks_Listbox.SelectedItem
            // without a null check.
            GetRackInfo.IsEnabled = false;
            // Fills both RackList and ChassisList in one pass over the drawing, so no second scan
            // is needed for chassis.
            getListOfRacks();
            // The same rack name can appear on many blocks, so duplicates are dropped and the
            // names sorted alphabetically before display; for example, R02, R01, R02 becomes R01,
            // R02.
            List<string> UselessRackList = RackList.Distinct().ToList();
            UselessRackList.Sort();
            for (int i = 0; i < UselessRackList.Count(); i++)
            {
                // The ItemsSource assignment sits inside the loop, so with an empty list it is
                // never made and the list box keeps no source.
                ListOfRacks_Listbox.ItemsSource = UselessRackList;
            }
            // Chassis names get the same distinct-and-sort treatment as the rack names above.
            List<string> UselessChassisList = ChassisList.Distinct().ToList();
            UselessChassisList.Sort();
            for (int i = 0; i < UselessChassisList.Count(); i++)
            {
                ListOfChassis_Listbox.ItemsSource = UselessChassisList;
            }

        }

        /// <summary>
        /// Fills <see cref="RackList"/> and <see cref="ChassisList"/> with the rack and chassis names found in the drawing.
        /// </summary>
        private void getListOfRacks()
        {
            // Reads from whichever drawing is active when the window is built; a later switch of
            // drawing does not refresh the lists.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Teigha.DatabaseServices.HostApplicationServices hs = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                Teigha.DatabaseServices.BlockTable blktbl = (tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable);
                // Walks every block table record, including model space, the layouts and block
                // definitions, so names inside nested definitions are collected too.
                foreach (Teigha.DatabaseServices.ObjectId blkBtrOid in blktbl)
                {
                    Teigha.DatabaseServices.BlockTableRecord blkBtr = (tr.GetObject(blkBtrOid, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTableRecord);
                    foreach (Teigha.DatabaseServices.ObjectId btrOid in blkBtr)
                    {
                        Teigha.DatabaseServices.DBObject obj = tr.GetObject(btrOid, Teigha.DatabaseServices.OpenMode.ForRead);

                        // Only block references carry attributes; every other entity type is
                        // skipped.
                        if (obj is Teigha.DatabaseServices.BlockReference)
                        {
                            try
                            {
                                Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)obj;
                                Teigha.DatabaseServices.ObjectId tempId = br.ObjectId;
                                Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                                // Opens each attribute reference by id within the same transaction
                                // so its Tag and TextString can be read.
                                foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                                {
                                    Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);

                                    // Tags are compared exactly and case-sensitively, so a tag
                                    // such as "RackName" would not match.
                                    if (attr.Tag.Equals("RACKNAME"))
                                    {
                                        RackList.Add(attr.TextString);
                                    }
                                    // A block can carry both tags, in which case its values land
                                    // in both lists.
                                    if (attr.Tag.Equals("FRAMENAME"))
                                    {
                                        ChassisList.Add(attr.TextString);
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception el)
                            {

                            }
                        }
                    }
                }
                // Only reads are made, so the commit just closes the transaction.
                tr.Commit();
            }
        }

        /// <summary>
        /// Adds the chassis names found in the drawing to <see cref="RackList"/>.
        /// </summary>
        private void getListOfChassis()
        {
            // Scans the drawing the same way as getListOfRacks but puts FRAMENAME values into
            // RackList, not ChassisList.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Teigha.DatabaseServices.HostApplicationServices hs = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                Teigha.DatabaseServices.BlockTable blktbl = (tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable);
                foreach (Teigha.DatabaseServices.ObjectId blkBtrOid in blktbl)
                {
                    Teigha.DatabaseServices.BlockTableRecord blkBtr = (tr.GetObject(blkBtrOid, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTableRecord);
                    foreach (Teigha.DatabaseServices.ObjectId btrOid in blkBtr)
                    {
                        Teigha.DatabaseServices.DBObject obj = tr.GetObject(btrOid, Teigha.DatabaseServices.OpenMode.ForRead);

                        if (obj is Teigha.DatabaseServices.BlockReference)
                        {
                            try
                            {
                                Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)obj;
                                Teigha.DatabaseServices.ObjectId tempId = br.ObjectId;
                                Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;

                                foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                                {
                                    Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                                    if (attr.Tag.Equals("FRAMENAME"))
                                    {
                                        // These chassis names are appended after any rack names
                                        // already in RackList, with no de-duplication.
                                        RackList.Add(attr.TextString);
                                    }
                                }
                            }
                            catch (Teigha.Runtime.Exception el)
                            {

                            }
                        }
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Sorts device distinct list based on 
        /// <para>LOCATION attribute value </para>
        /// </summary>
        /// <param name="DistinctList">List where the device attributes are stored.</param>
        /// <returns>List of devices sorted.</returns>
        private List<Teigha.DatabaseServices.ObjectId> SortListOfDevice(List<Teigha.DatabaseServices.ObjectId> DistinctList)
        {
            // The locals Sysname and Location shadow the static fields of the same name, so this
            // sort leaves the fields set by attrBR untouched.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            string Sysname = "";
            string Location = "";
            List<CardLocation> ListofCardLocations = new List<CardLocation>();

            // Each id is opened in its own short read transaction.
            foreach (Teigha.DatabaseServices.ObjectId br_ObId in DistinctList)
            {

                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)tr.GetObject(br_ObId, Teigha.DatabaseServices.OpenMode.ForRead);
                    Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                    // SysnameList is created anew for each block, so the check below only stops a
                    // second LOCATION attribute on the same block from adding another entry.
                    List<string> SysnameList = new List<string>();


                    // temp keeps the last SYSNAME, PATCHNAME or TERMNAME read; it is still empty
                    // if the name attribute comes after LOCATION in attribute order.
                    String temp = String.Empty;
                    foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                    {
                        Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);

                        if (attr.Tag.Equals("SYSNAME") || attr.Tag.Equals("PATCHNAME") || attr.Tag.Equals("TERMNAME"))
                        {
                            temp = attr.TextString;
                        }

                        if (attr.Tag.Equals("LOCATION"))
                        {
                            Location = attr.TextString;
                            List<string> LocationList = ListofCardLocations.Select(x => x.Location).ToList();
                            if (!SysnameList.Contains(temp))
                            {
                                // Accepts rack positions such as "R01, Unit 12, Front" or "R01,
                                // Top, Rear": a prefix, then Unit with an optional number or Top,
                                // then a trailing part, each separated by a comma and a space.
                                // LOCATION values of any other shape are dropped from the result.
                                System.Text.RegularExpressions.Regex mountType = new System.Text.RegularExpressions.Regex(@"(.+)(, )(Unit|Top)( \d+)?(, )(.+)");
                                if (mountType.Match(attr.TextString).Success)
                                {
                                    LocationList.Add(attr.TextString);
                                    CardLocation Data = new CardLocation();
                                    Data.Location = attr.TextString;
                                    Data.Obj = br_ObId;
                                    ListofCardLocations.Add(Data);

                                }

                            }
                            // Recorded whether or not the location matched, so a later LOCATION on
                            // the same block with the same name is skipped.
                            SysnameList.Add(temp);

                        }
                    }
                }
            }
            // Positions whose second field says Top are split off here and removed from the main
            // list, so only numbered Unit entries reach the numeric sort.
            List<CardLocation> ListofTop = new List<CardLocation>();
            foreach (CardLocation Data in ListofCardLocations)
            {
                // The second comma-space field, for example "Unit 12" in "R01, Unit 12, Front",
                // decides the group.
                if (Data.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(1).Contains("Top"))
                {
                    ListofTop.Add(Data);
                }
            }

            //remove all that contain Top from main list IN CURRENT LIST
            ListofCardLocations.RemoveAll(x => x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(1).Contains("Top"));
            //get DistinctedBR_ID list
            List<Teigha.DatabaseServices.ObjectId> tempDistinctHighlight = ListofCardLocations.OrderByDescending(x => Convert.ToInt32(x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(1).Split(' ').ElementAt(1)).ToString("D2")).Select(x => x.Obj).ToList();

            //Add the top list and place at the top of the sorted list
            foreach (CardLocation Data in ListofTop)
            {
                // Inserting each Top entry at index 0 puts the Top group above all units, but in
                // the reverse of its collection order; for example, Top entries A then B come out
                // as B, A.
                tempDistinctHighlight.Insert(0, Data.Obj);
            }
            // The units are ordered by the number after "Unit", formatted as a two-digit string
            // and sorted descending. Units 5, 12 and 3 become "05", "12" and "03", so the output
            // runs Unit 12, 5, 3, below any Top entries.
            return tempDistinctHighlight;

        }

        /// <summary>
        /// Sorts Card distinct list based on 
        /// <para>LOCATION attribute value </para>
        /// </summary>
        /// <param name="DistinctList">List where the card attributes are stored.</param>
        /// <returns>Listof Cards list sorted.</returns>
        private List<Teigha.DatabaseServices.ObjectId> SortListOfCards(List<Teigha.DatabaseServices.ObjectId> DistinctList)
        {
            // Like SortListOfDevice, the locals here shadow the static Sysname and Location
            // fields.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            string Sysname = "";
            string Location = "";
            List<CardLocation> ListofCardLocations = new List<CardLocation>();


            // The input order decides which block wins when two blocks share a LOCATION text,
            // because only the first one seen is kept.
            foreach (Teigha.DatabaseServices.ObjectId br_ObId in DistinctList)
            {
                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {

                    Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)tr.GetObject(br_ObId, Teigha.DatabaseServices.OpenMode.ForRead);
                    Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;

                    foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                    {
                        Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);

                        if (attr.Tag.Equals("LOCATION"))
                        {
                            Location = attr.TextString;
                            List<string> LocationList = ListofCardLocations.Select(x => x.Location).ToList();
                            // De-duplicates on the full LOCATION text, so two cards in the same
                            // slot of the same chassis collapse to the first one.
                            if (!LocationList.Contains(attr.TextString))
                            {
                                // Accepts card positions such as "CH1, Row 2, Slot 7" or "CH1, Row
                                // 2, Slots 3-4"; locations in any other shape are left out of the
                                // result.
                                System.Text.RegularExpressions.Regex mountType = new System.Text.RegularExpressions.Regex(@"(.+)(, )(Row \d+)(, )(Slot)(s)?( )(.+)");
                                if (mountType.Match(attr.TextString).Success)
                                {
                                    LocationList.Add(attr.TextString);
                                    CardLocation Data2 = new CardLocation();
                                    Data2.Location = attr.TextString;
                                    Data2.Obj = br_ObId;
                                    ListofCardLocations.Add(Data2);
                                }
                            }
                        }
                    }
                }
            }
            
            //get DistinctedBR_ID list
            List<Teigha.DatabaseServices.ObjectId> tempDistinctHighlight = ListofCardLocations.OrderBy(x => System.Text.RegularExpressions.Regex.Replace(x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(1), @"\d+", m => m.Value.PadLeft(9, '0'))).ThenBy(x => System.Text.RegularExpressions.Regex.Replace(x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(2).Split(' ').ElementAt(1), @"\d+", m => m.Value.PadLeft(9, '0'))).Select(x => x.Obj).ToList();
            // CardLocationList, sorted as text, is not returned; only the ids are.
            List<string> CardLocationList = ListofCardLocations.OrderBy(x => x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(1)).ThenBy(x => x.Location.Split(new string[] { ", " }, StringSplitOptions.None).ElementAt(2).Split(' ').ElementAt(1)).Select(x => x.Location).ToList();

            // The ids are ordered first by the row field, then by the text after "Slot" or
            // "Slots". Each run of digits is left-padded to nine places, so the ordering is
            // numeric rather than textual: "Row 2" becomes "Row 000000002" and sorts before "Row
            // 10", and "Slots 3-4" compares as "000000003-000000004".
            return tempDistinctHighlight;

        }

        /// <summary>
        /// Sets <see cref="GetRackInfo"/> to "Enable" when a rack is selected else "Disable".
        /// </summary>
        private void SetButton()
        {
            // A rack that is deselected again (Ctrl+click) disables the button too.
            GetRackInfo.IsEnabled = (ListOfRacks_Listbox.SelectedItem != null) ? true : false;
        }

        /// <summary>
        /// Selects all BR entities in drawing and lists them.
        /// </summary>
        private void SelectAllBR()
        {
            // Collects every block reference in the drawing into SelectedBR and SelectedBR_ID;
            // both are fields and are not emptied here, so each call appends to what is already
            // there.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            Teigha.DatabaseServices.HostApplicationServices hs = Teigha.DatabaseServices.HostApplicationServices.Current;
            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                //open block table in read mode
                Teigha.DatabaseServices.BlockTable blktbl = (tr.GetObject(db.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable);
                //write to each block table id
                foreach (Teigha.DatabaseServices.ObjectId blkBtrOid in blktbl)
                {
                    //open the block table record for blktbl read mode
                    Teigha.DatabaseServices.BlockTableRecord blkBtr = (tr.GetObject(blkBtrOid, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTableRecord);
                    //write for block table records in btrOid in blkBtr (in read mode)
                    foreach (Teigha.DatabaseServices.ObjectId btrOid in blkBtr)
                    {
                        //gets the object of the btrOid's in the blkBtr in read mode
                        Teigha.DatabaseServices.DBObject obj = tr.GetObject(btrOid, Teigha.DatabaseServices.OpenMode.ForRead);
                        //if(obj is blockreference)
                        if (obj is Teigha.DatabaseServices.BlockReference)
                        {
                            // The cast cannot fail after the type test above; the list additions
                            // are all that the try block guards.
                            try
                            {
                                //create blockreference br = obj as Block Reference
                                Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)obj;
                                //add br to list of blkrefs
                                SelectedBR.Add(br);
                                //add br objectId to list of blkRefids
                                SelectedBR_ID.Add(br.ObjectId);
                            }
                            catch (Teigha.Runtime.Exception e)
                            {

                            }
                        }
                    }
                }
                // Only reads were made; the stored BlockReference objects are held after this
                // transaction ends.
                tr.Commit();
            }
        }

        /// <summary>
        /// Lists ObjectId's specified by the SelectedRack using a list as input
        /// </summary>
        /// <param name="SelectedBR_ID">List of Object IDs</param>
        /// <param name="SelectedRack">Current Selected Rack from List</param>
        /// <returns>List of Object IDs for the SelectedRcks</returns>
        private List<Teigha.DatabaseServices.ObjectId> DistinctBR(List<Teigha.DatabaseServices.ObjectId> SelectedBR_ID, string SelectedRack)
        {
            // Keeps the ids whose LOCATION prefix equals SelectedRack, at most one id per device
            // name. It adds them to the DistinctedBR_ID and Sysnames fields and returns that same
            // field list.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            List<Teigha.DatabaseServices.BlockReference> availableBR = new List<Teigha.DatabaseServices.BlockReference>();
            List<string> SysnameList = new List<string>();
            string temp = "";
            string Location = "";
            for (int i = 0; i < SelectedBR_ID.Count(); i++)
            {
                // Reset before each attrBR call because attrBR only assigns fields whose tags are
                // present; a block without a TERMNAME would otherwise inherit the previous block's
                // value.
                Termname = "";
                Patchname = "";
                Sysname = "";
                // attrBR also fills Sysname from SYSNAME or FRAMENAME, and it appends to
                // HardOptions and Options as a side effect.
                attrBR(SelectedBR_ID.ElementAt(i));
                // The name precedence is PATCHNAME over TERMNAME over SYSNAME/FRAMENAME, because
                // the patch check runs last and overwrites the others.
                if (!Termname.Equals(""))
                {
                    Sysname = Termname;
                }
                if (!Patchname.Equals(""))
                {
                    Sysname = Patchname;
                }
                string actTemp = "";
                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)tr.GetObject(SelectedBR_ID.ElementAt(i), Teigha.DatabaseServices.OpenMode.ForRead);
                    Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                    foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                    {
                        Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                        if (attr.Tag.Equals("LOCATION"))
                        {

                            Location = attr.TextString;
                            // Splits on a bare comma, so "R01, Unit 12, Front" gives locstr "R01"
                            // with no trailing space; the match against SelectedRack is exact and
                            // case-sensitive.
                            string[] locals = Location.Split(',');
                            string locstr = locals[0];
                            // The Sysnames check keeps the first block for each name; every block
                            // with no name attribute shares the name "", so only the first of
                            // those is kept.
                            if (locstr.Equals(SelectedRack) && !Sysnames.Contains(Sysname))
                            {

                                DistinctedBR_ID.Add(SelectedBR_ID.ElementAt(i));
                                Sysnames.Add(Sysname);
                            }
                        }

                    }
                    tr.Commit();
                }
            }
            return DistinctedBR_ID;
        }

        //returns the rack selected in the list
        public string getSelectedRack()
        {
            // Assumes an item is selected; with no selection, SelectedItem is null and ToString
            // throws.
            string chosenRack = ListOfRacks_Listbox.SelectedItem.ToString();
            return chosenRack;
        }

        private string TermConnectors(Teigha.DatabaseServices.BlockReference Block)
        {
            return "";
        }
        /// <summary>
        /// Distincts PatchPanels contained in <see langword="List(BlockReference)"/>.
        /// </summary>
        /// <param name="SelectedBR"> The <see cref="Teigha.DatabaseServices.BlockReference"/> list.</param>
        /// <returns>A patch panel distincted list.</returns>
        private List<Teigha.DatabaseServices.BlockReference> DistinctPatch(List<Teigha.DatabaseServices.BlockReference> SelectedBR)
        {
            // Keeps the first block reference for each distinct PATCHNAME value, in input order;
            // blocks without a PATCHNAME attribute are dropped.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            List<Teigha.DatabaseServices.BlockReference> availableBR = new List<Teigha.DatabaseServices.BlockReference>();
            List<string> SysnameList = new List<string>();
            string temp = "";
            string Location = "";
            for (int i = 0; i < SelectedBR.Count(); i++)
            {
                // The transaction is only needed to open the attribute references by id; the block
                // references themselves come from the caller.
                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Teigha.DatabaseServices.AttributeCollection attCol = SelectedBR.ElementAt(i).AttributeCollection;
                    foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                    {
                        Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                        if (attr.Tag.Equals("PATCHNAME"))
                        {
                            // Writes the shared static Sysname field, so any caller relying on
                            // Sysname sees the last PATCHNAME read here.
                            Sysname = attr.TextString;
                            if (SysnameList.Contains(Sysname))
                            {
                                // Moves on to this block's next attribute rather than to the next
                                // block.
                                continue;
                            }
                            else
                            {
                                SysnameList.Add(Sysname);
                                availableBR.Add(SelectedBR.ElementAt(i));
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            // With no patch panels in the input, an empty list is returned.
            return availableBR;
        }

        /// <summary>
        /// Distincts TermPanels contained in <see langword="List(BlockReference)"/>.
        /// </summary>
        /// <param name="SelectedBR"> The <see cref="Teigha.DatabaseServices.BlockReference"/> list.</param>
        /// <returns>A termination panel distincted list.</returns>
        private List<Teigha.DatabaseServices.BlockReference> DistinctTerm(List<Teigha.DatabaseServices.BlockReference> SelectedBR)
        {
            // Same first-wins de-duplication as DistinctPatch, keyed on TERMNAME instead of
            // PATCHNAME.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            List<Teigha.DatabaseServices.BlockReference> availableBR = new List<Teigha.DatabaseServices.BlockReference>();
            List<string> SysnameList = new List<string>();
            string temp = "";
            string Location = "";
            for (int i = 1, count = 0, j = 0; j < SelectedBR.Count(); j++)
            {
                using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                {
                    Teigha.DatabaseServices.AttributeCollection attCol = SelectedBR.ElementAt(j).AttributeCollection;
                    foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                    {
                        Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                        if (attr.Tag.Equals("TERMNAME"))
                        {
                            // Like DistinctPatch, this overwrites the static Sysname field.
                            Sysname = attr.TextString;
                            if (SysnameList.Contains(Sysname))
                            {
                                continue;
                            }
                            else
                            {
                                SysnameList.Add(Sysname);
                                availableBR.Add(SelectedBR.ElementAt(j));
                            }
                        }
                    }
                    tr.Commit();
                }
            }
            // Blocks without a TERMNAME attribute are absent from the returned list.
            return availableBR;
        }

        //get term panel types from term panels
        private string TermTypeString(Teigha.DatabaseServices.BlockReference TermPanel, string TypeString)
        {
            // Returns the block's FULL DESCRIPTION text, or TypeString unchanged when the block
            // has no such attribute.
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                Teigha.DatabaseServices.AttributeCollection attCol = TermPanel.AttributeCollection;
                foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                {
                    Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                    if (attr.Tag.Equals("FULL DESCRIPTION"))
                    {
                        // If the tag appears more than once, the last one in attribute order wins.
                        TypeString = attr.TextString;
                    }
                }
                tr.Commit();
            }
            return TypeString;
        }

        /// <summary>
        /// Copies one block's attributes into the static fields: Sysname, FullModel, Power,
        /// Location, IP_addr, Rackname, RackSize, DepthOfRack, Termname, PatchType, Patchname,
        /// Patchsize, User and WidthOfRack. Fields whose tag is absent keep their old value, so
        /// callers reset the ones they read before calling. HardOptions and Options grow with every
        /// call.
        /// </summary>
        private void attrBR(Teigha.DatabaseServices.ObjectId br_ObId)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database db = doc.Database;
            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
            {
                Teigha.DatabaseServices.BlockReference br = (Teigha.DatabaseServices.BlockReference)tr.GetObject(br_ObId, Teigha.DatabaseServices.OpenMode.ForRead);
                Teigha.DatabaseServices.AttributeCollection attCol = br.AttributeCollection;
                foreach (Teigha.DatabaseServices.ObjectId arId in attCol)
                {
                    Teigha.DatabaseServices.AttributeReference attr = (Teigha.DatabaseServices.AttributeReference)tr.GetObject(arId, Teigha.DatabaseServices.OpenMode.ForRead);
                    // SYSNAME and FRAMENAME both write Sysname; if a block has both, whichever
                    // comes later in attribute order wins.
                    if (attr.Tag.Equals("SYSNAME"))
                    {
                        Sysname = attr.TextString;
                    }
                    if (attr.Tag.Equals("FRAMENAME"))
                    {
                        Sysname = attr.TextString;
                    }
                    if (attr.Tag.Equals("MODEL"))
                    {
                        FullModel = attr.TextString;
                    }
                    // The remaining tags are matched by substring, not equality, so one attribute
                    // can set several fields; for example, any tag containing SIZE sets RackSize.
                    if (attr.Tag.Contains("HARD"))
                    {
                        HardOptions.Add(attr.TextString);
                    }
                    // Tags containing HARD go only to HardOptions, because the second test
                    // excludes them from Options.
                    if (attr.Tag.Contains("OPTION") && !attr.Tag.Contains("HARD"))
                    {
                        Options.Add(attr.TextString);
                    }
                    if (attr.Tag.Contains("POWER"))
                    {
                        Power = attr.TextString;
                    }
                    // Location is the value that callers put in the table's first column.
                    if (attr.Tag.Contains("LOCATION"))
                    {
                        Location = attr.TextString;
                    }
                    if (attr.Tag.Contains("IP"))
                    {
                        IP_addr = attr.TextString;
                    }
                    if (attr.Tag.Contains("RACKNAME"))
                    {
                        Rackname = attr.TextString;
                    }
                    if (attr.Tag.Contains("SIZE"))
                    {
                        RackSize = attr.TextString;
                    }
                    if (attr.Tag.Contains("DEPTH"))
                    {
                        DepthOfRack = attr.TextString;
                    }
                    if (attr.Tag.Contains("TERMNAME"))
                    {
                        Termname = attr.TextString;
                    }
                    if (attr.Tag.Contains("TYPE"))
                    {
                        PatchType = attr.TextString;
                    }
                    if (attr.Tag.Contains("PATCHNAME"))
                    {
                        Patchname = attr.TextString;
                    }
                    // The QUANTITY value is stored in Patchsize.
                    if (attr.Tag.Contains("QUANTITY"))
                    {
                        Patchsize = attr.TextString;
                    }
                    if (attr.Tag.Contains("USER"))
                    {
                        User = attr.TextString;
                    }
                    // Widths are stored as written, except that the two values below are replaced
                    // with their inch labels; any other value is kept unchanged.
                    if (attr.Tag.Contains("WIDTH"))
                    {
                        WidthOfRack = attr.TextString;
                        // 483 and 254 map to the 19-inch and 10-inch rack labels.
                        if (WidthOfRack.Equals("483")) WidthOfRack = "19 inches";
                        if (WidthOfRack.Equals("254")) WidthOfRack = "10 inches";
                    }
                }
                tr.Commit();
            }
        }

        /// <summary>
        /// Empties the list in place, the same as Clear, so the field keeps the same list object
        /// for the next click.
        /// </summary>
        private void PurgeList(List<string> list)
        {
            list.RemoveRange(0, list.Count());
        }


        #region Events
        /// <summary>
        /// Keeps the rack button's enabled state in step with the list box selection.
        /// </summary>
        private void ListOfRacks_Listbox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            // With no active drawing, the button state is left as it was.
            if (doc == null)
                return;
            SetButton();
        }
        /// <summary>
        /// Builds and places the device table for the rack selected in ListOfRacks_Listbox.
        /// </summary>
        private void GetRackInfo_Click(object sender, RoutedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            // The window is hidden rather than closed, so the drawing is free for the placement
            // drag that follows.
            Hide();
            // Appends to SelectedBR and SelectedBR_ID, which persist across clicks.
            SelectAllBR();
            string selectedrack = "";
            selectedrack = ListOfRacks_Listbox.SelectedItem.ToString();
            // Narrows the collected ids to one per device name located in this rack.
            List<Teigha.DatabaseServices.ObjectId> distinctID = DistinctBR(SelectedBR_ID, selectedrack);
            // Puts Top positions first, then units by descending number.
            distinctID = SortListOfDevice(distinctID);

            try
            {
                for (int i = 0; i < distinctID.Count(); i++)
                {
                    // These statics are cleared before each attrBR call so that values from the
                    // previous device do not leak into this row.
                    Sysname = "";
                    Termname = "";
                    Patchname = "";
                    Location = "";
                    FullModel = "";
                    attrBR(distinctID.ElementAt(i));
                    // Termination and patch panels carry no MODEL attribute of their own here, so
                    // a fixed label stands in the model column; a patch name overrides a
                    // termination name.
                    if (!Termname.Equals(""))
                    {
                        Sysname = Termname;
                        FullModel = "Termination Panel";
                    }
                    if (!Patchname.Equals(""))
                    {
                        Sysname = Patchname;
                        FullModel = "Patch Panel";
                    }
                    // Position, System_names, Quantity and Full_Model grow in step, so index i in
                    // each describes the same device.
                    Position.Add(Location);
                    System_names.Add(Sysname);
                    // Each listed device counts as one unit; no quantity attribute is read.
                    Quantity.Add("1");
                    Full_Model.Add(FullModel);
                }
                // If no device matched, a message is shown and the method returns before any table
                // is built.
                if (Position.Count == 0)
                {
                    
                    Information information = new Information("This Rack does not contain any devices");
                    information.ShowDialog();
                    return;
                }
            }
            catch (ArgumentNullException el)
            {

            }

            //table stuff
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database acCur = acDoc.Database;
            Bricscad.EditorInput.Editor ed = acDoc.Editor;
            Teigha.DatabaseServices.Table tb = new Teigha.DatabaseServices.Table();

            // Starts from the drawing's current table style; the per-cell settings below override
            // its text height and alignment.
            tb.TableStyle = acCur.Tablestyle;

            //setting number of rows
            tb.NumRows = Position.Count;
            //setting number of columns
            tb.NumColumns = 4;
            //setting cell heigths
            tb.SetRowHeight(3);
            //setting text heigths
            tb.SetTextHeight(2, 1);
            //setting column widhts
            tb.SetColumnWidth(0, 65);
            // Column widths are in drawing units: position 65, name 35, model 100, quantity 10.
            tb.SetColumnWidth(1, 35);
            tb.SetColumnWidth(2, 100);
            tb.SetColumnWidth(3, 10);

            //temporary array inizialization
            string[,] data = new string[Position.Count, 4];
            // Copies the four parallel lists into a grid so the cell loop below can index by row
            // and column.
            for (int i = 0; i < Position.Count; i++)
            {
                data[i, 0] = Position.ElementAt(i).ToString();
                data[i, 1] = System_names.ElementAt(i).ToString();
                data[i, 2] = Full_Model.ElementAt(i).ToString();
                data[i, 3] = Quantity.ElementAt(i).ToString();
            }

            //inserting rows contents
            for (int i = 0; i < Position.Count; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    // Each data cell gets text height 2.5 and centred alignment individually.
                    tb.SetTextHeight(i, j, 2.5);
                    tb.SetTextString(i, j, data[i, j]);
                    tb.SetAlignment(i, j, Teigha.DatabaseServices.CellAlignment.MiddleCenter);
                }
            }

            // Inserts one row of height 3 at index 0, pushing every data row down by one. For
            // example, 3 devices give 4 rows: row 0 is the title and rows 1 to 3 hold the data.
            tb.InsertRows(0, 3, 1);
            // The title cell shows the selected rack name.
            tb.Cells[0, 0].TextString = selectedrack;
            tb.Cells[0, 0].TextHeight = 2.5;

            // Merges row 0 across all four columns so the title spans the table.
            Teigha.DatabaseServices.CellRange mergeCells = Teigha.DatabaseServices.CellRange.Create(tb, 0, 0, 0, 3);
            tb.MergeCells(mergeCells);
            // Row 1 is now the first data row; if the style reports it as merged, it is split so
            // its four values stay in separate cells.
            Teigha.DatabaseServices.Row row = tb.Rows[1];
            if (row.IsMerged == true)
            {
                tb.UnmergeCells(row);
            }

            // Computes the table's final size before the jig draws it.
            tb.GenerateLayout();
            //insert table to dwg space
            using (acDoc.LockDocument())
            {
                // The document lock is held around both the drag and the write, as both happen
                // from this window rather than from a command.
                TableJig jigTable = new TableJig(tb);
                Bricscad.EditorInput.PromptResult res = ed.Drag(jigTable);

                // A cancelled or failed drag leaves the drawing unchanged and discards the table.
                if (res.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    using (Teigha.DatabaseServices.Transaction Tx = acDoc.TransactionManager.StartTransaction())
                    {
                        Teigha.DatabaseServices.BlockTable blockTable;
                        blockTable = (Teigha.DatabaseServices.BlockTable)Tx.GetObject(acDoc.Database.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead);
                        Teigha.DatabaseServices.BlockTableRecord blockTableRecord;
                        // Model space is opened for write so the placed table can be appended to
                        // it.
                        blockTableRecord = (Teigha.DatabaseServices.BlockTableRecord)Tx.GetObject(blockTable[Teigha.DatabaseServices.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite);
                        blockTableRecord.AppendEntity(jigTable.GetEntity());
                        // Registers the new table with the transaction so it is saved on commit.
                        Tx.AddNewlyCreatedDBObject(jigTable.GetEntity(), true);
                        Tx.Commit();
                    }
                }
            }

            // Empties the four row lists whether or not the table was placed, so the next click
            // starts with empty lists.
            PurgeList(Position);
            PurgeList(System_names);
            PurgeList(Quantity);
            PurgeList(Full_Model);



        }

        /// <summary>
        /// Replaces this window with the raldadex.GUI.Table window.
        /// </summary>
        private void SelectEntitiesBTN_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                if (doc == null)
                    return;
                // Closes this window before the other window is shown.
                Close();
                raldadex.GUI.Table table = new raldadex.GUI.Table();
                table.Show();
            }
            catch
            {

            }
        }

        /// <summary>
        /// Builds and places a card table for the chassis selected in ListOfChassis_Listbox,
        /// following the same steps as GetRackInfo_Click.
        /// </summary>
        private void GetChassisInfo_Click(object sender, RoutedEventArgs e)
        {
            Bricscad.ApplicationServices.Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            // This button has no enabled-state guard, so a missing selection is caught here before
            // SelectedItem is read.
            if (ListOfChassis_Listbox.SelectedItem == null)
                return;
            Hide();
            SelectAllBR();
            string selectedrack = "";
            selectedrack = ListOfChassis_Listbox.SelectedItem.ToString();
            // The chassis name is matched against the first comma part of each LOCATION, just as a
            // rack name is.
            List<Teigha.DatabaseServices.ObjectId> distinctID = DistinctBR(SelectedBR_ID, selectedrack);
            // Orders the cards by row, then by slot, instead of by unit.
            distinctID = SortListOfCards(distinctID);

            try
            {
                for (int i = 0; i < distinctID.Count(); i++)
                {
                    Sysname = "";
                    Termname = "";
                    Patchname = "";
                    Location = "";
                    FullModel = "";
                    // The same reset-call-read sequence as in the rack handler fills one table row
                    // per card.
                    attrBR(distinctID.ElementAt(i));
                    if (!Termname.Equals(""))
                    {
                        Sysname = Termname;
                        FullModel = "Termination Panel";
                    }
                    if (!Patchname.Equals(""))
                    {
                        Sysname = Patchname;
                        FullModel = "Patch Panel";
                    }
                    Position.Add(Location);
                    System_names.Add(Sysname);
                    Quantity.Add("1");
                    Full_Model.Add(FullModel);
                }
                // An empty chassis shows a message and returns before any table is built.
                if (Position.Count == 0)
                {
                    
                    Information information = new Information("This Chassis does not contain any devices");
                    information.ShowDialog();
                    return;
                }
            }
            catch (ArgumentNullException el)
            {

            }

            //table stuff
            Bricscad.ApplicationServices.Document acDoc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            Teigha.DatabaseServices.Database acCur = acDoc.Database;
            Bricscad.EditorInput.Editor ed = acDoc.Editor;
            Teigha.DatabaseServices.Table tb = new Teigha.DatabaseServices.Table();

            tb.TableStyle = acCur.Tablestyle;

            //setting number of rows
            tb.NumRows = Position.Count;
            //setting number of columns
            tb.NumColumns = 4;
            //setting cell heigths
            tb.SetRowHeight(3);
            //setting text heigths
            tb.SetTextHeight(2, 1);
            //setting column widhts
            tb.SetColumnWidth(0, 65);
            tb.SetColumnWidth(1, 35);
            tb.SetColumnWidth(2, 100);
            tb.SetColumnWidth(3, 10);

            //temporary array inizialization
            string[,] data = new string[Position.Count, 4];
            for (int i = 0; i < Position.Count; i++)
            {
                data[i, 0] = Position.ElementAt(i).ToString();
                data[i, 1] = System_names.ElementAt(i).ToString();
                data[i, 2] = Full_Model.ElementAt(i).ToString();
                data[i, 3] = Quantity.ElementAt(i).ToString();
            }

            //inserting rows contents
            for (int i = 0; i < Position.Count; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    tb.SetTextHeight(i, j, 2.5);
                    tb.SetTextString(i, j, data[i, j]);
                    tb.SetAlignment(i, j, Teigha.DatabaseServices.CellAlignment.MiddleCenter);
                }
            }

            // As in the rack table, a title row is inserted above the data rows.
            tb.InsertRows(0, 3, 1);
            // The title cell shows the chassis name, held in the variable named selectedrack.
            tb.Cells[0, 0].TextString = selectedrack;
            tb.Cells[0, 0].TextHeight = 2.5;

            Teigha.DatabaseServices.CellRange mergeCells = Teigha.DatabaseServices.CellRange.Create(tb, 0, 0, 0, 3);
            tb.MergeCells(mergeCells);
            Teigha.DatabaseServices.Row row = tb.Rows[1];
            if (row.IsMerged == true)
            {
                tb.UnmergeCells(row);
            }

            tb.GenerateLayout();
            //insert table to dwg space
            using (acDoc.LockDocument())
            {
                TableJig jigTable = new TableJig(tb);
                // The user places the table by dragging; only an OK result writes it to model
                // space.
                Bricscad.EditorInput.PromptResult res = ed.Drag(jigTable);

                if (res.Status == Bricscad.EditorInput.PromptStatus.OK)
                {
                    using (Teigha.DatabaseServices.Transaction Tx = acDoc.TransactionManager.StartTransaction())
                    {
                        Teigha.DatabaseServices.BlockTable blockTable;
                        blockTable = (Teigha.DatabaseServices.BlockTable)Tx.GetObject(acDoc.Database.BlockTableId, Teigha.DatabaseServices.OpenMode.ForRead);
                        Teigha.DatabaseServices.BlockTableRecord blockTableRecord;
                        blockTableRecord = (Teigha.DatabaseServices.BlockTableRecord)Tx.GetObject(blockTable[Teigha.DatabaseServices.BlockTableRecord.ModelSpace], Teigha.DatabaseServices.OpenMode.ForWrite);
                        blockTableRecord.AppendEntity(jigTable.GetEntity());
                        Tx.AddNewlyCreatedDBObject(jigTable.GetEntity(), true);
                        Tx.Commit();
                    }
                }
            }

            // Clears the row lists after the drag, as the rack handler does.
            PurgeList(Position);
            PurgeList(System_names);
            PurgeList(Quantity);
            PurgeList(Full_Model);

        }
        #endregion Events

    }
}
