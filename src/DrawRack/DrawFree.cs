/*
 * Lets the user pick a block reference in the active drawing and reads its attribute values. It
 * then looks up the device's width, height and depth, and its power when the block carries none,
 * in an SQLite table by manufacturer and model. Finally it opens DrawFreeGUI modally with the
 * results. Both constructors follow the same path: prompt, lock the document, read inside a
 * transaction, query, then show the window after the lock is released. They differ in which
 * attribute tags they read and in whether a location or the option lists reach the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Application = Bricscad.ApplicationServices.Application;
using Scheme_Manager.BELDAVIOLight.DrawFreeLight;


namespace DrawRack
{
    /// <summary>
    /// All work happens in the constructors; an instance only holds what one pick-and-lookup run
    /// fills in before it is handed to the window.
    /// </summary>
    class DrawFree
    {
        // file items
        double _width, _height, _depth;
        /// <summary>
        /// Filled from the IP, POWER and LOCATION attributes; _power may instead come from the
        /// database, and _location is only read by the constructor that takes a string.
        /// </summary>
        string _ip, _power, _location;
        double _rx, _ry, _rz;
        string _fullModel;
        /// <summary>
        /// Collected in attribute order. Tags containing HARD OPTION go to _hard_options and other
        /// tags containing OPTION go to _options. Only the parameterless constructor fills them;
        /// the other passes both to the window empty.
        /// </summary>
        System.Collections.Generic.List<string> _hard_options = new System.Collections.Generic.List<string>();
        System.Collections.Generic.List<string> _options = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Set from the SYSNAME tag (or FRAMENAME in the parameterless constructor) and from MODEL,
        /// which is read as the manufacturer followed by the model name, separated by spaces.
        /// </summary>
        string _selectedSYSNAME;
        string _selectedMODEL;

        /// <summary>
        /// Returns silently when there is no active document or the prompt is cancelled. It shows a
        /// message and returns when the pick is not a block or the lookup throws; otherwise it
        /// always ends by opening the window.
        /// </summary>
        public DrawFree()
        {
            // get active document
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            Editor ed = doc.Editor;

            // select a block
            PromptEntityOptions opt1 = new PromptEntityOptions("\nSelect GALRIRIO's block");
            PromptEntityResult sel = ed.GetEntity(opt1);

            if (sel.Status != PromptStatus.OK)
                return;

            ObjectId entId = sel.ObjectId;
            // The document is locked and read within a transaction; the dialog is only shown after
            // both are released below.
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    Entity ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);
                    // flag1 marks a SYSNAME or FRAMENAME tag and flag2 a MODEL tag; the database
                    // lookup runs only when both were found.
                    bool flag1 = false;
                    bool flag2 = false;
                    if (ent is BlockReference) // if the entity is block
                    {
                        BlockReference block = (BlockReference)tr.GetObject(ent.ObjectId, OpenMode.ForRead);

                        AttributeCollection attCol1 = block.AttributeCollection;
                        foreach (ObjectId atId in attCol1)
                        {
                            DBObject obj = tr.GetObject(atId, OpenMode.ForRead);
                            AttributeReference attRef = obj as AttributeReference;
                            // If both SYSNAME and FRAMENAME are present, whichever comes later in
                            // the collection wins, since each match overwrites the field.
                            if (attRef.Tag.Equals("SYSNAME") || attRef.Tag.Equals("FRAMENAME"))
                            {
                                flag1 = true;
                                _selectedSYSNAME = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("MODEL"))
                            {
                                flag2 = true;
                                _selectedMODEL = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("IP"))
                            {
                                _ip = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("POWER"))
                            {
                                _power = attRef.TextString;
                            }

                            if (attRef.Tag.Contains("HARD OPTION"))
                            {
                                _hard_options.Add(attRef.TextString);
                            }

                            // A tag such as HARD OPTION 1 contains OPTION too, so the HARD test
                            // keeps each tag in only one of the two lists.
                            if (attRef.Tag.Contains("OPTION") && !attRef.Tag.Contains("HARD"))
                            {
                                _options.Add(attRef.TextString);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("\nYou did not select GALRIRIO block.");
                        return;
                    }

                    // Without both tags the lookup is skipped, so width, height and depth stay at
                    // their default 0 when the window opens.
                    if ((flag1) && (flag2))
                    {
                        _fullModel = _selectedMODEL;
                        // The first space-separated token is the manufacturer and the rest,
                        // rejoined with single spaces, is the model: "Acme XR 200" gives
                        // manufacturer "Acme" and model "XR 200". A one-word value leaves the
                        // model empty, and repeated spaces survive as empty tokens joined back in.
                        string[] fullModelDetails = _fullModel.Split(' ');
                        string _fullManufacturer = fullModelDetails[0];
                        string _fullModel_v2 = "";
                        int j = 1;
                        // Appends a space after every token except the last, where break ends the
                        // loop.
                        while (j < fullModelDetails.Count())
                        {
                            _fullModel_v2 += fullModelDetails[j];
                            if (j == (fullModelDetails.Count() - 1))
                            {
                                break;
                            }
                            else { _fullModel_v2 += " "; j++; }
                        }
                        // let's find it in the database
                        try
                        {
                            // Matching ignores case by upper-casing both the columns and the
                            // values, and single quotes are doubled so they stay inside the SQL
                            // string literals. The three sizes come back as one string joined with
                            // '?' and are split on it below.
                            string sizeInfo = DatabaseMethods.getInfoSQLite(_fullManufacturer, "SELECT Width || '?' || Height || '?' || Depth from Full_Table " +
                                                                            "WHERE upper(Manufacturer) =  '" + _fullManufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + _fullModel_v2.ToUpper().Replace("'", "''") + "'");
                            fullModelDetails = sizeInfo.Split('?');

                            // A POWER attribute on the block takes precedence; only when none was
                            // found is the database value used, with " W" appended.
                            if (_power == null)
                            {
                                string powerInfo = DatabaseMethods.getInfoSQLite(_fullManufacturer, "SELECT Power from Full_Table " +
                "WHERE upper(Manufacturer) =  '" + _fullManufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + _fullModel_v2.ToUpper().Replace("'", "''") + "'");
                                _power = powerInfo + " W";
                            }

                        }
                        catch (Exception)
                        {
                            MessageBox.Show("\nThe device doesn't exist in your database");
                            return;
                        }

                        // XmlConvert parses with invariant formatting, so a '.' decimal separator
                        // is expected whatever the machine's culture. This parsing sits outside
                        // the try, so a value that is not a number throws out of the constructor
                        // instead of showing the message.
                        _width = System.Xml.XmlConvert.ToDouble(fullModelDetails[0]);
                        _height = System.Xml.XmlConvert.ToDouble(fullModelDetails[1]);
                        _depth = System.Xml.XmlConvert.ToDouble(fullModelDetails[2]);
                    }
                    // Nothing here was opened for write; committing just ends the transaction.
                    tr.Commit();
                }
            }

            // show window
            string GUI_title = "Choose properties";
            // ShowDialog blocks until the window closes; the window's own add button then works on
            // the values passed here.
            DrawFreeGUI window = new DrawFreeGUI(_width, _height, _depth, _selectedSYSNAME, _selectedMODEL, _ip, _power, GUI_title, _options, _hard_options);
            window.ShowDialog();
        }

        /// <summary>
        /// Same sequence as the parameterless constructor, but only SYSNAME (not FRAMENAME) sets
        /// the name, a LOCATION tag is read, option tags are not collected, and the window overload
        /// taking a location is used.
        /// </summary>
        public DrawFree(string viewBlock)
        {
            // get active document
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;

            Editor ed = doc.Editor;

            // select a block
            PromptEntityOptions opt1 = new PromptEntityOptions("\nSelect GALRIRIO's block");
            PromptEntityResult sel = ed.GetEntity(opt1);

            if (sel.Status != PromptStatus.OK)
                return;

            ObjectId entId = sel.ObjectId;
            using (doc.LockDocument())
            {
                using (Transaction tr = doc.TransactionManager.StartTransaction())
                {
                    Entity ent = (Entity)tr.GetObject(entId, OpenMode.ForRead);
                    bool flag1 = false;
                    bool flag2 = false;
                    if (ent is BlockReference) // if the entity is block
                    {
                        BlockReference block = (BlockReference)tr.GetObject(ent.ObjectId, OpenMode.ForRead);

                        AttributeCollection attCol1 = block.AttributeCollection;
                        foreach (ObjectId atId in attCol1)
                        {
                            DBObject obj = tr.GetObject(atId, OpenMode.ForRead);
                            AttributeReference attRef = obj as AttributeReference;
                            if (attRef.Tag.Equals("SYSNAME"))
                            {
                                flag1 = true;
                                _selectedSYSNAME = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("MODEL"))
                            {
                                flag2 = true;
                                _selectedMODEL = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("IP"))
                            {
                                _ip = attRef.TextString;
                            }

                            if (attRef.Tag.Equals("POWER"))
                            {
                                _power = attRef.TextString;
                            }

                            // _location stays null when the block has no LOCATION tag; the window
                            // then builds its result through the overload without a location.
                            if (attRef.Tag.Equals("LOCATION"))
                            {
                                _location = attRef.TextString;
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("\nYou did not select GALRIRIO block.");
                        return;
                    }

                    if ((flag1) && (flag2))
                    {
                        _fullModel = _selectedMODEL;
                        string[] fullModelDetails = _fullModel.Split(' ');
                        string _fullManufacturer = fullModelDetails[0];
                        string _fullModel_v2 = "";
                        int j = 1;
                        while (j < fullModelDetails.Count())
                        {
                            _fullModel_v2 += fullModelDetails[j];
                            if (j == (fullModelDetails.Count() - 1))
                            {
                                break;
                            }
                            else { _fullModel_v2 += " "; j++; }
                        }
                        // let's find it in the database
                        try
                        {
                            string sizeInfo = DatabaseMethods.getInfoSQLite(_fullManufacturer, "SELECT Width || '?' || Height || '?' || Depth from Full_Table " +
                                                                            "WHERE upper(Manufacturer) =  '" + _fullManufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + _fullModel_v2.ToUpper().Replace("'", "''") + "'");
                            fullModelDetails = sizeInfo.Split('?');

                            if (_power == null)
                            {
                                string powerInfo = DatabaseMethods.getInfoSQLite(_fullManufacturer, "SELECT Power from Full_Table " +
                "WHERE upper(Manufacturer) =  '" + _fullManufacturer.ToUpper().Replace("'", "''") + "' AND upper(Model) = '" + _fullModel_v2.ToUpper().Replace("'", "''") + "'");
                                _power = powerInfo + " W";
                            }

                        }
                        catch (Exception)
                        {
                            MessageBox.Show("\nThe device doesn't exist in your database");
                            return;
                        }

                        _width = System.Xml.XmlConvert.ToDouble(fullModelDetails[0]);
                        _height = System.Xml.XmlConvert.ToDouble(fullModelDetails[1]);
                        _depth = System.Xml.XmlConvert.ToDouble(fullModelDetails[2]);
                    }
                    tr.Commit();
                }
            }

            // show window
            string GUI_title = "Choose properties";
            // _options and _hard_options are still empty here, since this constructor never adds
            // to them.
            DrawFreeGUI window = new DrawFreeGUI(_width, _height, _depth, _selectedSYSNAME, _selectedMODEL, _ip, _power, GUI_title, _location, _options, _hard_options);
            window.ShowDialog();
        }
    }
}
