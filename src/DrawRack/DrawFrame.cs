/*
 * Gets a device's sysname, model and other attributes, either from a block reference the user
 * picks in the active BricsCAD drawing or from a supplied coordinates item. It then looks up the
 * device's width, height and depth, plus power when that is missing, in an SQLite table. These
 * values go to BlockItself3, with each dimension divided by ten. Both constructors first call
 * FindExistedNames, which scans model space for a block whose FRAMENAME attribute equals the
 * sysname, and they stop if one is found. All the work happens inside the constructors, and any
 * failure shows a message box and returns before anything is drawn.
 */
using System;
using System.Windows;

using Bricscad.ApplicationServices;
using Bricscad.EditorInput;

using Teigha.DatabaseServices;
using Teigha.Geometry;

using Application = Bricscad.ApplicationServices.Application;

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;

namespace DrawRack
{
    class DrawFrame
    {
        /// <summary>
        /// Dimensions parsed from the database text; they are divided by ten only when passed on,
        /// so a stored 600 becomes 60.
        /// </summary>
        double _width;
        double _height;
        double _depth;

        string _ip;
        string _power;
        string _location;

        double _rx;
        double _ry;
        double _rz;

        string _fullModel;

        string _selectedSYSNAME;

        string _selectedMODEL;
        /// <summary>
        /// Filled only by the picking constructor; the item-based constructor passes both lists on
        /// empty.
        /// </summary>
        List<string> _hard_options = new List<string>();
        List<string> _options = new List<string>();
                
        public DrawFrame(int slots, int rows, string slot_arragment)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            // Without an active document the constructor returns silently and nothing is drawn.
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptEntityOptions prOp = new PromptEntityOptions("\nSelect GALRIRIO's device for frame creating");
            PromptEntityResult prEr = ed.GetEntity(prOp);
            // A cancelled prompt or any non-OK status ends here, before the document is locked.
            if (!(prEr.Status == PromptStatus.OK)) return;
            ObjectId selectedObjectID = prEr.ObjectId;
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    Entity eEntity = (Entity)tr.GetObject(selectedObjectID, OpenMode.ForRead);
                    bool SYSNAME = false, MODEL = false;
                    if (eEntity is BlockReference)
                    {
                        BlockReference br = (BlockReference)tr.GetObject(eEntity.ObjectId, OpenMode.ForRead);
                        AttributeCollection attCol = br.AttributeCollection;
                        // Tags are matched exactly and case-sensitively. If a tag repeats, the
                        // last value wins for the single-value fields.
                        foreach (ObjectId objID in attCol)
                        {
                            DBObject dbObj = tr.GetObject(objID, OpenMode.ForRead);
                            AttributeReference attRef = dbObj as AttributeReference;
                            if (attRef.Tag.Equals("SYSNAME")) { SYSNAME = true; _selectedSYSNAME = attRef.TextString; }
                            if (attRef.Tag.Equals("MODEL")) { MODEL = true; _selectedMODEL = attRef.TextString; }
                            if (attRef.Tag.Equals("IP")) { _ip = attRef.TextString; }
                            if (attRef.Tag.Equals("LOCATION")) { _location = attRef.TextString; }
                            if (attRef.Tag.Equals("POWER")) { _power = attRef.TextString; }
                            // A tag such as "HARD OPTION 1" lands only in _hard_options. "OPTION
                            // 2" fails this test but passes the next one, so it lands only in
                            // _options.
                            if (attRef.Tag.Contains("HARD OPTION")) { _hard_options.Add(attRef.TextString); }
                            if ((attRef.Tag.Contains("OPTION"))&&(!attRef.Tag.Contains("HARD"))){ _options.Add(attRef.TextString); }

                        }
                    }
                    else
                    {
                        MessageBox.Show("\nYou did not select GALRIRIO device.");
                        return;
                    }
                    bool RNs = false;
                    // This runs before the SYSNAME flag is checked. If no SYSNAME tag was read,
                    // null is compared, no FRAMENAME text equals it, and control falls through to
                    // the "did not select" message. FindExistedNames locks the document and starts
                    // its own transaction while this one is still open.
                    FindExistedNames(_selectedSYSNAME, out RNs);
                    if (RNs) { System.Windows.MessageBox.Show("Frame "+ _selectedSYSNAME +" already exists. Please, choose another Sysname", "Attention!", MessageBoxButton.OK, MessageBoxImage.Warning); return; }
                    if ((SYSNAME)&&(MODEL))
                    {
                        _fullModel = _selectedMODEL;
                        // The first space-separated token is the vendor, and the rest are rejoined
                        // with single spaces. "Acme XR 200" gives vendor "Acme" and model "XR
                        // 200". A double space leaves an empty token, which adds an extra space to
                        // the model.
                        string[] partsModel = _fullModel.Split(new[] { ' ' });
                        string vendorID = partsModel[0];
                        string modelID = "";
                        for (int i = 1; i < partsModel.Count(); i++) { 
                            modelID += partsModel[i];
                            // Stopping on the last token keeps a trailing space out of modelID.
                            if(i == partsModel.Count() - 1) { break; }
                            modelID += " ";
                        }            
                        try{                             
                             // Width, height and depth come back as one string joined with '?',
                             // for example "600?45?800". Both sides are upper-cased so matching
                             // ignores case. Single quotes are doubled so they stay inside the SQL
                             // literals.
                             string XYZ = DatabaseMethods.getInfoSQLite(vendorID, @"SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '"+vendorID.ToUpper().Replace("'", "''")+"' AND upper(Model) = '"+modelID.ToUpper().Replace("'", "''")+"'");
                             partsModel = XYZ.Split(new[] { '?' });
                            // Power is queried only when the block had no POWER attribute, and the
                            // result gets a " W" suffix, for example "250 W".
                            if (_power == null) {
                                var POWER = DatabaseMethods.getInfoSQLite(vendorID, @"SELECT Power from Full_Table WHERE upper(Manufacturer) =  '" + vendorID.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + modelID.ToUpper().Replace("'", "''") + "'");
                                _power = POWER.ToString() +" W"; 
                            };
                        }
                        catch(Exception ex)
                        {
                            string ss = ex.Message;
                            MessageBox.Show("\nThe device doesn't exist in your database");
                            return;
                        }

                        

                        // XmlConvert parses with invariant rules, so "600?45?800" yields 600, 45
                        // and 800 whatever the machine culture is.
                        _width = XmlConvert.ToDouble(partsModel[0]);
                        _height = XmlConvert.ToDouble(partsModel[1]);
                        _depth = XmlConvert.ToDouble(partsModel[2]);
                    }
                    else
                    {
                        MessageBox.Show("\nYou did not select GALRIRIO device.");
                        return;
                    }
                                   
                    // The transaction only read objects; committing ends it before drawing starts
                    // outside the lock.
                    tr.Commit();

                }
            }
           
            // The object is created only for its side effects and is never used afterwards.
            BlockItself3 block = new BlockItself3(_width/10, _height / 10, _depth / 10, _selectedMODEL, _selectedSYSNAME, _ip, _power, _options, _hard_options, slots, rows, slot_arragment, _location);
            // Redraws the editor so the new frame is visible.
            ed.UpdateScreen();
        }

        /// <summary>
        ///  Работа с белой базой через API
        /// </summary>
        /// <param name="slots"></param>
        /// <param name="rows"></param>
        /// <param name="slot_arragment"></param>
        /// <param name="item"></param>
        public DrawFrame(int slots, int rows, string slot_arragment, BELDAVIO.GalririoItemCoordinates item) 
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            
            // Both flags are always set from the item, so no drawing entity is prompted for or
            // inspected.
            bool SYSNAME = false, MODEL = false;
          
                SYSNAME = true;
                _selectedSYSNAME = item.Sysname;
                MODEL = true;
                // The combined text serves as the model label, while the queries below use
                // item.Manufacturer and item.Model directly.
                _selectedMODEL = item.Manufacturer+" "+item.Model;

            bool RNs = false;
            // The duplicate check is the same as in the picking path, but here it runs without an
            // enclosing lock or transaction.
            FindExistedNames(_selectedSYSNAME, out RNs);

            if (RNs) 
            { 
                System.Windows.MessageBox.Show("Frame " + _selectedSYSNAME + " already exists. Please, choose another Sysname", "Attention!", MessageBoxButton.OK, MessageBoxImage.Warning); 
                return; 
            }

            if ((SYSNAME) && (MODEL))
            {
                _fullModel = _selectedMODEL;
                string[] partsModel = _fullModel.Split(new[] { ' ' });
               
                try
                {
                    string XYZ = DatabaseMethods.getInfoSQLite(item.Manufacturer, @"SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  '" + item.Manufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + item.Model.ToUpper().Replace("'", "''") + "'");
                    // This replaces the split of the full model made just above, so only the three
                    // dimension parts are used.
                    partsModel = XYZ.Split(new[] { '?' });
                    // No attributes are read in this constructor, so _power is still null here and
                    // power is always queried.
                    if (_power == null)
                    {
                        var POWER = DatabaseMethods.getInfoSQLite(item.Manufacturer, @"SELECT Power from Full_Table WHERE upper(Manufacturer) =  '" + item.Manufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + item.Model.ToUpper().Replace("'", "''") + "'");
                        _power = POWER.ToString() + " W";
                    };
                }
                catch (Exception ex)
                {
                    string ss = ex.Message;
                    MessageBox.Show("\nThe device doesn't exist in your database");
                    return;
                }



                // Missing or non-numeric dimensions are not caught here; only the lookup above is
                // guarded.
                _width = XmlConvert.ToDouble(partsModel[0]);
                _height = XmlConvert.ToDouble(partsModel[1]);
                _depth = XmlConvert.ToDouble(partsModel[2]);
            }
            else
            {
                MessageBox.Show("\nYou did not select GALRIRIO device.");
                return;
            }

            // The IP, location and X, Y placement come from the item rather than from block
            // attributes.
            BlockItself3 block = new BlockItself3(_width / 10, _height / 10, _depth / 10, _selectedMODEL, 
                _selectedSYSNAME, item.IP, _power, _options, _hard_options, slots, rows, slot_arragment, 
                item.Location,
                item.X, item.Y);
            ed.UpdateScreen();
        }

        /// <summary>
        /// Returns through RNs1 whether any model-space block reference has a FRAMENAME attribute
        /// whose text exactly and case-sensitively equals _Sysname.
        /// </summary>
        public void FindExistedNames(string _Sysname, out bool RNs1)
        {
            // Starts as false, so a missing document reports that no frame exists.
            RNs1 = false;
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            using (doc.LockDocument())
            {
                Transaction trans = db.TransactionManager.StartTransaction();
                using (trans)
                {
                    ///Get ModelSpace 
                    BlockTable bt = (BlockTable)trans.GetObject(db.BlockTableId, OpenMode.ForRead);
                    // Only model space is scanned, so frames kept in paper-space layouts or block
                    // definitions are not found.
                    BlockTableRecord record = (BlockTableRecord)(bt[BlockTableRecord.ModelSpace]).GetObject(OpenMode.ForRead);

                    // Every entity is opened, but only block references have their attributes
                    // checked.
                    foreach (ObjectId id in record)
                    {
                        Entity ent = null;
                        ent = trans.GetObject(id, OpenMode.ForRead) as Entity;
                        if (ent is BlockReference)
                        {
                            BlockReference br = (BlockReference)trans.GetObject(id, OpenMode.ForRead);
                            AttributeCollection attCol = br.AttributeCollection;
                            foreach (ObjectId objID in attCol)
                            {
                                DBObject dbObj = trans.GetObject(objID, OpenMode.ForRead);
                                AttributeReference attRef = dbObj as AttributeReference;
                                if (attRef.Tag.Equals("FRAMENAME"))
                                {
                                    if (attRef.TextString.Equals(_Sysname))
                                    {
                                        RNs1 = true;
                                        // This leaves only the attribute loop; the outer scan
                                        // keeps going, but RNs1 never goes back to false.
                                        break;

                                    }
                                }


                            }

                        }
                    }

                    // Nothing was modified; the commit just closes the read-only transaction.
                    trans.Commit();

                }

            }
        }
    }
}
