/*
 * Looks up a device's width, height and depth in its manufacturer's SQLite library, matching
 * manufacturer and model without regard to case. It then opens DrawFreeGUI as a modal dialog with
 * those values. The document stays locked only during the lookup. If a lookup throws, for example
 * because the file is missing and null reaches Split, or no row matches, the constructor shows a
 * message and returns without opening the dialog.
 */
using System;
using System.Windows;
using System.Xml;
using System.Data.SQLite;
using Teigha.DatabaseServices;
using Bricscad.ApplicationServices;

namespace Scheme_Manager.BELDAVIOLight.DrawFreeLight
{
    class DrawFreeLight
    {
        private double _width;
        private double _height;
        private double _depth;

        private string _ip;
        private string _power;
        private string _location;

        private double _rx;
        private double _ry;
        private double _rz;

        private string _fullModel;
        private string _selectedSYSNAME;
        private string _selectedMODEL;

        public DrawFreeLight(Scheme_Manager.BELDAVIOLight.Additional.Device dv, Transaction tr, Document doc)
        {
            string yn;
            DrawFreeGUI drawFreeGUI;

            using (doc.LockDocument())
            {
                string[] arr;
                string myManufacturer = dv.Manufacturer;
                string myModel = dv.Model;

                try
                {
                    // The three columns are joined with '?' into one value because getInfoSQLite
                    // returns a single scalar. For example, "600?400?300" splits into three parts.
                    string str = DatabaseMethods.getInfoSQLite(myManufacturer,
                    "SELECT Width || '?' || Height || '?' || Depth from Full_Table WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model",
                    new SQLiteParameter("@manufacturer", myManufacturer.ToUpper()),
                    new SQLiteParameter("@model", myModel.ToUpper()));

                    arr = str.Split('?');

                    // _power starts as null in a new instance, so this query runs. A failure here
                    // also ends in the catch below.
                    if (_power == null)
                    {
                        string power = DatabaseMethods.getInfoSQLite(myManufacturer,
                        "SELECT Power from Full_Table WHERE upper(Manufacturer) =  @manufacturer AND upper(Model) = @model",
                        new SQLiteParameter("@manufacturer", myManufacturer.ToUpper()),
                        new SQLiteParameter("@model", myModel.ToUpper()));

                        _power = power.ToString() + " W";
                    }
                }
                catch (Exception ex)
                {
                    string ms = ex.Message;

                    System.Windows.MessageBox.Show("\nThe device doesn't exist in your database");
                    return;
                }

                // The device object's Power replaces any value read from the database.
                _power = dv.Power.ToString() + " W";
                // XmlConvert parses without regard to culture, so the stored numbers must use '.'
                // as the decimal separator.
                _width = XmlConvert.ToDouble(arr[0]);
                _height = XmlConvert.ToDouble(arr[1]);
                _depth = XmlConvert.ToDouble(arr[2]);
            }

            yn = " INSERT NEW DEVICE:";
            // Passing tr and doc selects the dialog constructor without a location. The model text
            // is the manufacturer and model joined by a space.
            drawFreeGUI = new DrawFreeGUI(_width, _height, _depth, dv.Sysname, dv.Manufacturer + " " + dv.Model, dv.IP, _power, yn, tr, doc);
            drawFreeGUI.ShowDialog();
        }
    }
}
