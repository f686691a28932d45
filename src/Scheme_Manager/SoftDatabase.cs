/*
 * Static helpers read device, option and parameter data from SQLite files in the public
 * SharedLibrary folder, one file per manufacturer with an .xml extension. Each call opens its own
 * connection, runs one command, copies the rows into small data objects as strings and closes
 * again. Nothing is kept between calls. Some methods build the file path from the manufacturer;
 * others take a full connection string and raw SQL from the caller. GetDatabaseCache walks every
 * such file to build flat lists of devices and options, using the two classes at the end.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Windows;
using Newtonsoft.Json;
using Scheme_Manager.BELDAVIOLight.Additional;
using Scheme_Manager.Attributes.Classes;
using Scheme_Manager.EquipmentList;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Ex = Bricscad.ApplicationServices.Application;
using Exception = System.Exception;

namespace Scheme_Manager
{
    public static class SoftDatabase
    {
        public static List<HardOption> GetHardOptions(string manufacturer, string model)
        {
            List<HardOption> lstHardOpt = new List<HardOption>();

            // The manufacturer is also the file name, so manufacturer X reads
            // C:\Users\Public\SharedLibrary\X.xml.
            string connectionString = @"Data Source=" + "C:\\" + @"Users\Public" + @"\SharedLibrary\" + manufacturer + ".xml" + ";Version=3";

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                using (SQLiteCommand command = conn.CreateCommand())
                {
                    // Both sides are upper-cased, so ASCII letter case is ignored when matching,
                    // and each matching row becomes one HardOption.
                    command.CommandText = "select * from Options_Hard WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    command.Parameters.AddWithValue("@model", model.ToUpper());

                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            HardOption HardOpt = new HardOption();

                            HardOpt.Manufacturer = dr["Manufacturer"].ToString();
                            HardOpt.Model = dr["Model"].ToString();
                            HardOpt.INs = dr["INs"].ToString();
                            HardOpt.OUTs = dr["OUTs"].ToString();
                            HardOpt.Comment = dr["Comment"].ToString();
                            HardOpt.Power = dr["Power"].ToString();
                            HardOpt.OptName = dr["OptName"].ToString();

                            lstHardOpt.Add(HardOpt);
                        }
                    }
                }
                conn.Close();
            }

            return lstHardOpt;
        }
        /// <summary>
        /// Returns a single hard option, looked up in the manufacturer's file.
        /// </summary>
        public static HardOption GetHardOption(string manufacturer, string model)
        {
            HardOption hardOpt = new HardOption();

            string connectionString = @"Data Source=" + "C:\\" + @"Users\Public" + @"\SharedLibrary\" + manufacturer + ".xml" + ";Version=3";

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                using (SQLiteCommand command = conn.CreateCommand())
                {
                    // The model argument is compared with the OptName column, not Model; the
                    // manufacturer only picks the file.
                    command.CommandText = "select * from Options_Hard WHERE upper(OptName) = @model";
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.AddWithValue("@model", model.ToUpper());

                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        // Every row overwrites the same object, so with several matches the last
                        // row read wins. With none, an empty HardOption with unset fields is
                        // returned.
                        while (dr.Read())
                        {
                            hardOpt.Manufacturer = dr["Manufacturer"].ToString();
                            hardOpt.Model = dr["Model"].ToString();
                            hardOpt.INs = dr["INs"].ToString();
                            hardOpt.OUTs = dr["OUTs"].ToString();
                            hardOpt.Comment = dr["Comment"].ToString();
                            hardOpt.Power = dr["Power"].ToString();
                            hardOpt.OptName = dr["OptName"].ToString();
                        }
                    }
                }
                conn.Close();
            }

            return hardOpt;
        }
        /// <summary>
        /// Same lookup as GetHardOptions but on the Options table, and only manufacturer, model,
        /// comment and option name are read.
        /// </summary>
        public static List<SoftOption> GetSoftOptions(string manufacturer, string model)
        {
            List<SoftOption> lstSoftOpt = new List<SoftOption>();

            string connectionString = @"Data Source=" + "C:\\" + @"Users\Public" + @"\SharedLibrary\" + manufacturer + ".xml" + ";Version=3";

            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
            {
                conn.Open();

                using (SQLiteCommand command = conn.CreateCommand())
                {
                    command.CommandText = "select * from Options WHERE upper(Manufacturer) = @manufacturer AND upper(Model) = @model ORDER BY Manufacturer";
                    command.CommandType = System.Data.CommandType.Text;
                    command.Parameters.AddWithValue("@manufacturer", manufacturer.ToUpper());
                    command.Parameters.AddWithValue("@model", model.ToUpper());

                    using (SQLiteDataReader dr = command.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            SoftOption softOpt = new SoftOption();

                            softOpt.Manufacturer = dr["Manufacturer"].ToString();
                            softOpt.Model = dr["Model"].ToString();
                            softOpt.Comment = dr["Comment"].ToString();
                            softOpt.OptName = dr["OptName"].ToString();

                            lstSoftOpt.Add(softOpt);
                        }
                    }
                }
                conn.Close();
            }

            return lstSoftOpt;
        }
        /// <summary>
        /// Runs the caller's SQL as given, with no bound parameters and no result. Errors from
        /// opening or executing reach the caller.
        /// </summary>
        public static void RunQuery(string connection, string command)
        {
            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = System.Data.CommandType.Text;

                    cmd.ExecuteNonQuery();
                }
                conn.Close();
            }
        }
        /// <summary>
        /// Returns the first column of the first row as text. Any failure, including a query with
        /// no rows (ExecuteScalar gives null and ToString throws), is caught and becomes an empty
        /// string, so an empty result stands for both cases.
        /// </summary>
        public static string ReturnValue(string connection, string command)
        {
            string value = "";

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.CommandType = System.Data.CommandType.Text;

                        value = cmd.ExecuteScalar().ToString();

                    }
                    conn.Close();
                }

                return value;
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Turns a parameter id into its name from the Parameters table of the same database, with
        /// the id bound as a parameter. Any error or missing row gives an empty string.
        /// </summary>
        private static string ReturnParameterName(string connection, string id)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT parameter FROM Parameters WHERE id=@id";
                        cmd.CommandType = System.Data.CommandType.Text;
                        cmd.Parameters.AddWithValue("@id", id);

                        // Returning inside the using blocks still disposes the command and the
                        // connection.
                        return cmd.ExecuteScalar().ToString();
                    }
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        /// <summary>
        /// Works like ReturnValue but falls back to the text "Description" when the query fails or
        /// finds no row. A NULL column reads as an empty string, not as the fallback.
        /// </summary>
        public static string GetDescription(string connection, string command)
        {
            string value = "Description";

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(connection))
                {
                    conn.Open();

                    using (SQLiteCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandText = command;
                        cmd.CommandType = System.Data.CommandType.Text;

                        value = cmd.ExecuteScalar().ToString();
                    }
                    conn.Close();
                }

                return value;
            }
            catch (Exception)
            {
                return "Description";
            }
        }
        /// <summary>
        /// Collects one named column from every row. Convert.ToString turns a NULL into an empty
        /// string, so the list gets exactly one entry per row. A wrong column name throws to the
        /// caller.
        /// </summary>
        public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
            List<string> lstVal = new List<string>();

            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = System.Data.CommandType.Text;

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            lstVal.Add(Convert.ToString(dr[whatToParse]));
                        }
                    }
                }
                conn.Close();

                return lstVal;
            }
        }
        /// <summary>
        /// The caller's query must return manufacturer, model, value and parameter columns; the
        /// parameter column holds an id that is resolved to a name.
        /// </summary>
        public static List<Parameter> ReturnParameters(string connection, string command)
        {
            List<Parameter> lstParams = new List<Parameter>();

            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = System.Data.CommandType.Text;

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            Parameter param = new Parameter();

                            param.Manufacturer = dr["manufacturer"].ToString();
                            param.Model = dr["model"].ToString();
                            param.Value = dr["value"].ToString();
                            // Opens a second connection to the same file for every row while this
                            // reader is still open, so n rows cost n extra lookups. A failed
                            // lookup leaves ParameterForeign empty instead of stopping the loop.
                            param.ParameterForeign = ReturnParameterName(connection, dr["parameter"].ToString());

                            lstParams.Add(param);
                        }
                    }
                }
                conn.Close();

                return lstParams;
            }
        }
        /// <summary>
        /// Same as ReturnParameters, plus a sysname column copied into each ProjectAttribute.
        /// </summary>
        public static List<ProjectAttribute> ReturnProjectAttributes(string connection, string command)
        {
            List<ProjectAttribute> lstParams = new List<ProjectAttribute>();

            using (SQLiteConnection conn = new SQLiteConnection(connection))
            {
                conn.Open();

                using (SQLiteCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = command;
                    cmd.CommandType = System.Data.CommandType.Text;

                    using (SQLiteDataReader dr = cmd.ExecuteReader())
                    {
                        while (dr.Read())
                        {
                            ProjectAttribute param = new ProjectAttribute();

                            param.Sysname = dr["sysname"].ToString();
                            param.Manufacturer = dr["manufacturer"].ToString();
                            param.Model = dr["model"].ToString();
                            param.Value = dr["value"].ToString();
                            param.ParameterForeign = ReturnParameterName(connection, dr["parameter"].ToString());

                            lstParams.Add(param);
                        }
                    }
                    conn.Close();
                }

                return lstParams;
            }
        }
        /// <summary>
        /// Gathers devices from Full_Table and options from both Options and Options_Hard in every
        /// .xml file of the shared folder. Both out lists are created fresh on each call.
        /// </summary>
        public static void GetDatabaseCache(out List<DeviceCache> devicesCache, out List<OptionCache> optionsCache)
        {
            // This call sits outside the try, so a missing folder throws to the caller.
            string[] filesInDirectory = Directory.GetFiles(@"C:\\Users\Public\SharedLibrary", "*.xml");

            devicesCache = new List<DeviceCache>();
            optionsCache = new List<OptionCache>();

            foreach (string file in filesInDirectory)
            {
                // An error anywhere in one file, such as a missing table, abandons the rest of
                // that file. Rows already added from it stay, and the loop moves on to the next
                // file.
                try
                {
                    // Each file is read through three separate connections, one per table.
                    string conn = String.Format(@"Data Source={0}", file);
                    string command = "SELECT * FROM Full_Table";

                    using (SQLiteConnection connection = new SQLiteConnection(conn))
                    {
                        connection.Open();

                        using (SQLiteCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = command;
                            cmd.CommandType = System.Data.CommandType.Text;

                            using (SQLiteDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    DeviceCache deviceCache = new DeviceCache();

                                    deviceCache.Manufacturer = dr["Manufacturer"].ToString();
                                    deviceCache.Model = dr["Model"].ToString();
                                    // The Comment column fills Description.
                                    deviceCache.Description = dr["Comment"].ToString();

                                    devicesCache.Add(deviceCache);
                                }
                            }
                        }
                        connection.Close();
                    }

                    // Rows from Options and Options_Hard go into the same list with nothing
                    // marking which table they came from.
                    command = "SELECT * FROM Options";

                    using (SQLiteConnection connection = new SQLiteConnection(conn))
                    {
                        connection.Open();

                        using (SQLiteCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = command;
                            cmd.CommandType = System.Data.CommandType.Text;

                            using (SQLiteDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    OptionCache optionCache = new OptionCache();

                                    optionCache.Manufacturer = dr["Manufacturer"].ToString();
                                    optionCache.Model = dr["Model"].ToString();
                                    optionCache.OptName = dr["OptName"].ToString();
                                    optionCache.Description = dr["Comment"].ToString();

                                    optionsCache.Add(optionCache);
                                }
                            }
                        }
                        connection.Close();
                    }

                    command = "SELECT * FROM Options_Hard";

                    using (SQLiteConnection connection = new SQLiteConnection(conn))
                    {
                        connection.Open();

                        using (SQLiteCommand cmd = connection.CreateCommand())
                        {
                            cmd.CommandText = command;
                            cmd.CommandType = System.Data.CommandType.Text;

                            using (SQLiteDataReader dr = cmd.ExecuteReader())
                            {
                                while (dr.Read())
                                {
                                    OptionCache optionCache = new OptionCache();

                                    optionCache.Manufacturer = dr["Manufacturer"].ToString();
                                    optionCache.Model = dr["Model"].ToString();
                                    optionCache.OptName = dr["OptName"].ToString();
                                    optionCache.Description = dr["Comment"].ToString();

                                    optionsCache.Add(optionCache);
                                }
                            }
                        }
                        connection.Close();
                    }
                }
                catch (System.Exception)
                {

                }

            }
        }
    }

    /// <summary>
    /// One row from either option table; Description holds the Comment column.
    /// </summary>
    public class OptionCache
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string OptName { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// One device row from Full_Table; Description holds the Comment column.
    /// </summary>
    public class DeviceCache
    {
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string Description { get; set; }
    }
}
