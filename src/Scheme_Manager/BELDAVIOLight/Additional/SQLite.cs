/*
 * Queries SQLite database files that carry an .xml extension and sit in one fixed folder.
 * GetDeviceInfo reads one device row, matched by model, into a Device. GetDouble parses the number
 * fields with either a comma or a dot as the decimal mark. getInfoSQLite runs any scalar query and
 * returns its result as text, or an empty string if the file is missing or the query fails or
 * returns no row.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace Scheme_Manager.BELDAVIOLight.Additional
{
    public static class SQLite
    {
        /// <summary>
        /// The model match ignores case, since both sides are upper-cased. The manufacturer
        /// argument is used only for FullName. The table name is placed in quotes with any single
        /// quote doubled, while the model goes in as a parameter.
        /// </summary>
        public static Device GetDeviceInfo(string database, string table,string manufacturer, string model)
        {
            #region Database selection

            Device knownSwitch = new Device();

            using (SQLiteConnection connection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + database + ".xml;Version=3"))
            {
                connection.Open();
                using (SQLiteCommand command = connection.CreateCommand())
                {
                    // Columns are joined with '?' into one scalar so one value carries the whole
                    // row; a '?' inside a field shifts every later field. A NULL column is read as
                    // an empty field.
                    command.CommandText = "SELECT ifnull(Manuf, '') || '?' || ifnull(Mod, '') || '?' || ifnull(Sysname, '') || '?' || ifnull(INs, '') || '?' || ifnull(OUTs, '') || '?' || ifnull(Power, '') || '?' || ifnull(Options, '') || '?' || ifnull(Type, '') || '?' || ifnull(Options_Hard, '') || '?' || ifnull(User, '') || '?' || ifnull(Comment, '') FROM '" + table.Replace("'", "''") + "' WHERE upper(Model) = @model";
                    command.Parameters.AddWithValue("@model", model.ToUpper());
                    command.CommandType = CommandType.Text;
                    // No matching row gives null here and throws.
                    string command_result = command.ExecuteScalar().ToString();
                    command.ExecuteNonQuery();

                    // A row gives eleven fields in the column order of the query, from index 0 for
                    // Manuf to index 10 for Comment.
                    string[] arrayString = command_result.Split('?');
                    knownSwitch.Manufacturer = arrayString[0];
                    knownSwitch.Model = arrayString[1];
                    knownSwitch.Sysname = arrayString[2];
                    knownSwitch.INs = arrayString[3];
                    knownSwitch.OUTs = arrayString[4];
                    knownSwitch.Power = GetDouble(arrayString[5], 0);
                    knownSwitch.SoftOptions = arrayString[6];
                    knownSwitch.BlockForm = arrayString[7];
                    knownSwitch.HardOptions = arrayString[8];
                    // FullName is built from the caller's arguments, while BlockName is built from
                    // the stored Manuf and Mod. Both get the "_1" suffix used by
                    // NamesAndSymbols.GetBlockNameForInserting.
                    knownSwitch.FullName = manufacturer + model + "_1";
                    knownSwitch.BlockName = knownSwitch.Manufacturer + knownSwitch.Model + "_1";
                    knownSwitch.User = arrayString[9];
                    knownSwitch.Comment = arrayString[10];
                }

                connection.Close();
            }
            #endregion

            return knownSwitch;
        }

        /// <summary>
        /// Commas are turned into dots before parsing, so "1,5" gives 1.5. However, "1,000.5"
        /// becomes "1.000.5", fails to parse and returns defaultValue. A null value throws.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            double result;
            value = value.Replace(",", ".");

            // Only the decimal separator is set here, so any other number format settings keep
            // their defaults whatever the machine's culture is.
            NumberFormatInfo numberFormat = new NumberFormatInfo() { NumberDecimalSeparator = "." };

            if (!double.TryParse(value, NumberStyles.Any, numberFormat, out result))
            {
                result = defaultValue;
            }

            return result;
        }

        /// <summary>
        /// The commandText is run exactly as given. Only the first column of the first row is
        /// returned.
        /// </summary>
        public static string getInfoSQLite(string Database, string commandText)
        {
            string command_result;

            if (File.Exists("C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml"))
            {
                using (SQLiteConnection connection = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    connection.Open();
                    using (SQLiteCommand command = connection.CreateCommand())
                    {
                        command.CommandText = commandText;
                        command.CommandType = CommandType.Text;
                        try
                        {
                            // A query that returns no row gives null here. The
                            // NullReferenceException this causes is caught below and turned into
                            // an empty result.
                            command_result = command.ExecuteScalar().ToString();
                            command.ExecuteNonQuery();
                        }
                        catch (SQLiteException err)
                        {
                            command_result = "";
                        }
                        catch (System.NullReferenceException err)
                        {
                            command_result = "";
                        }
                    }
                    connection.Close();
                }
            }
            else
            {
                // A missing database file is not an error. The method returns the same empty
                // result as a failed query.
                command_result = "";
            }

            return command_result;

        }
    }
}
