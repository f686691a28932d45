/*
 * Reads device and option records from per-manufacturer SQLite databases stored as .xml files in a
 * shared public folder, opening one short-lived connection per call. GetDeviceInfo and
 * GetInfoSQLite first check that the file exists, while the option readers and ReturnList open the
 * connection directly. Results come back as plain strings, lists or model objects. GetInfoSQLite
 * returns an empty string instead of throwing on a missing file, a SQLite error or no row, so
 * callers treat "" like a failed lookup. GetDouble turns the stored power text into a number for
 * GetDeviceInfo.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using Scheme_Manager.BELDAVIOLight.Additional;

namespace BELDAVIO.Additional
{
    public static class SQLite
    {
        /// <summary>
        /// Builds a Device from the row of table whose upper-cased Model equals the upper-cased
        /// model argument, so the match ignores case. If the database file is missing, the Device
        /// comes back with its default fields.
        /// </summary>
        public static Device GetDeviceInfo(string database, string table, string manufacturer, string model)
        {
            Device device = new Device();
            if (File.Exists(@"C:\Users\Public\SharedLibrary\" + database + ".xml"))
            {
                using (SQLiteConnection conn = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + database + ".xml;Version=3"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        // The eleven columns are joined into one '?'-separated string so that a
                        // single ExecuteScalar call returns the whole row. ifnull turns each NULL
                        // into '' so every column still takes its slot in the split below. Single
                        // quotes in the table name are doubled so the name stays inside one quoted
                        // token.
                        cmd.CommandText = "SELECT ifnull(Manuf, '') || '?' || ifnull(Mod, '') || '?' || ifnull(Sysname, '') || '?' || ifnull(INs, '') || '?' || ifnull(OUTs, '') || '?' || ifnull(Power, '') || '?' || ifnull(Options, '') || '?' || ifnull(Type, '') || '?' || ifnull(Options_Hard, '') || '?' || ifnull(User, '') || '?' || ifnull(Comment, '') "
                            + $"FROM '{table.Replace("'", "''")}' WHERE upper(Model) = @model";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@model", model.ToUpper());

                        // ExecuteScalar returns the first column of the first row. With no
                        // matching row it returns null, and ToString throws, which this method
                        // does not catch.
                        string result = cmd.ExecuteScalar().ToString();

                        cmd.ExecuteNonQuery();
                        // Indexes 0 to 10 follow the column order of the SELECT. For example,
                        // "Abc?X1?SYS1?2?4?1,5?..." gives Manufacturer "Abc", Model "X1" and Power
                        // 1.5.
                        string[] results = result.Split('?');
                        device.Manufacturer= results[0];
                        device.Model = results[1];
                        device.Sysname = results[2];
                        device.INs = results[3];
                        device.OUTs = results[4];
                        device.Power = GetDouble(results[5], 0.0);
                        device.SoftOptions = results[6];
                        device.BlockForm = results[7];
                        device.HardOptions = results[8];
                        // FullName is built from the caller's arguments while BlockName uses the
                        // stored values, so they differ when case or spelling differs: arguments
                        // "abc" and "x1" with stored "Abc" and "X1" give "abcx1_1" and "AbcX1_1".
                        device.FullName = manufacturer + model + "_1";
                        device.BlockName = device.Manufacturer + device.Model + "_1";
                        device.User = results[9];
                        device.Comment = results[10];
                    }
                    conn.Close();
                }
            }
            return device;
        }

        /// <summary>
        /// Accepts either a comma or a dot as the decimal mark by turning commas into dots and
        /// parsing with a dot separator, so "1,5" and "1.5" both give 1.5. When parsing fails,
        /// TryParse leaves 0 in result and that 0 is returned.
        /// </summary>
        public static double GetDouble(string value, double defaultValue)
        {
            double result;

            value = value.Replace(",", ".");
            double.TryParse(value, NumberStyles.Any, new NumberFormatInfo { NumberDecimalSeparator = "." }, out result);

            return result;
        }

        /// <summary>
        /// Overload for commands with no parameters; it passes an empty parameter array to the full
        /// version.
        /// </summary>
        public static string GetInfoSQLite(string Database, string commandText)
        {
            return GetInfoSQLite(Database, commandText, new SQLiteParameter[0]);
        }

        /// <summary>
        /// Runs commandText and returns the first column of the first row as text. An empty string
        /// comes back when the file is missing, when SQLite reports an error, or when no row is
        /// found, because the null from ExecuteScalar makes ToString throw a NullReferenceException
        /// that is caught here.
        /// </summary>
        public static string GetInfoSQLite(string Database, string commandText, params SQLiteParameter[] parameters)
        {   
            string output;
            if (System.IO.File.Exists(@"C:\Users\Public\SharedLibrary\" + Database + ".xml"))
            {
                using (SQLiteConnection conn = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + Database + ".xml;Version=3"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = commandText;
                        cmd.CommandType = System.Data.CommandType.Text;
                        // A caller can pass null explicitly for the params array, so it is checked
                        // before AddRange.
                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }
                        try
                        {
                            output = cmd.ExecuteScalar().ToString();
                            cmd.ExecuteNonQuery();
                        }
                        catch (SQLiteException)
                        {
                            output = "";
                        }
                        catch (NullReferenceException)
                        {
                            output = "";
                        }
                    }
                    conn.Close();
                }
            }
            else
            {
                output = "";
            }

            return output;            
        }

        /// <summary>
        /// Parses passed Sqlite select command to the List <string>
        /// </summary>
        /// <param name="connection">DB connection e.g. "Data Source=C:\\Users\\Public\\SharedLibrary\\" + Manufacturer + ".xml;Version=3"</param>
        /// <param name="command">e.g. "select Model from Full_Table WHERE upper(Manufacturer) = '" + Manufacturer.ToUpper() + "' ORDER BY Model"</param>
        /// <param name="whatToParse">name of column to parse - e.g. Model</param>
        public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
            // The connection string is used as given, with no file check. Each row adds the value
            // of the named column, and Convert.ToString turns a NULL (DBNull) into "". Rows keep
            // the order the query returns them in.
            List<string> output = new List<string>();
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = System.Data.CommandType.Text;
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        output.Add(Convert.ToString(reader[whatToParse]));
                    }
                    conn.Close();
                }
                return output;
            }
        }

        /// <summary>
        /// Returns every row of Options_Hard for the manufacturer and model, compared in upper case
        /// on both sides. The database file is chosen by the manufacturer name, and each column is
        /// read by name, with NULL values becoming "" through ToString.
        /// </summary>
        public static List<HardOption> GetHardOptions(string manufacturer, string model)
        {
            List<HardOption> options = new List<HardOption>();
            using (SQLiteConnection conn = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + manufacturer + ".xml;Version=3"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        HardOption option = new HardOption();
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.INs = reader["INs"].ToString();
                        option.OUTs = reader["OUTs"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.Power = reader["Power"].ToString();
                        option.OptName = reader["OptName"].ToString();
                        options.Add(option);
                    }
                }
                conn.Close();
            }
            return options;
        }
        /// <summary>
        /// Looks up one hard option by OptName, which is taken from the model argument and matched
        /// in upper case; manufacturer only picks the database file. If several rows match, each
        /// overwrites the fields, so the last row read wins. With no match, the returned HardOption
        /// keeps its default values.
        /// </summary>
        public static HardOption GetHardOption(string manufacturer, string model)
        {
            HardOption option = new HardOption();
            using (SQLiteConnection conn = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + manufacturer + ".xml;Version=3"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options_Hard WHERE upper(OptName) = @optName";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@optName", model.ToUpper());
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.INs = reader["INs"].ToString();
                        option.OUTs = reader["OUTs"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.Power = reader["Power"].ToString();
                        option.OptName = reader["OptName"].ToString();
                        
                    }
                }
                conn.Close();
            }
            return option;
        }
        /// <summary>
        /// Follows the same pattern as GetHardOptions but reads the Options table and only the
        /// manufacturer, model, comment and option-name columns.
        /// </summary>
        public static List<SoftOption> GetSoftOptions(string manufacturer, string model)
        {
            List<SoftOption> options = new List<SoftOption>();
            using (SQLiteConnection conn = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + manufacturer + ".xml;Version=3"))
            {
                conn.Open();
                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "select * from Options WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    cmd.Parameters.AddWithValue("@model", model.ToUpper());
                    var reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        SoftOption option = new SoftOption();
                        option.Manufacturer = reader["Manufacturer"].ToString();
                        option.Model = reader["Model"].ToString();
                        option.Comment = reader["Comment"].ToString();
                        option.OptName = reader["OptName"].ToString();
                        options.Add(option);
                    }
                }
                conn.Close();
            }
            return options;
        }
    }
}
