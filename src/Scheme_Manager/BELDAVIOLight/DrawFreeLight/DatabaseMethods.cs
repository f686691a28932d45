/*
 * Runs one SQL statement against a SQLite database file named after the first argument, kept in a
 * fixed shared folder, and returns the first column of the first row as text. The overload without
 * parameters passes an empty parameter array to the main method. When the file is not found, the
 * method returns null and opens no connection.
 */
using System.IO;
using System.Data.SQLite;
using System.Data;

namespace Scheme_Manager.BELDAVIOLight.DrawFreeLight
{
    public static class DatabaseMethods
    {
        public static string getInfoSQLite(string Database, string commandText)
        {
            return getInfoSQLite(Database, commandText, new SQLiteParameter[0]);
        }

        public static string getInfoSQLite(string Database, string commandText, params SQLiteParameter[] parameters)
        {
            if (File.Exists("C:\\Users\\Public\\\\SharedLibrary\\" + Database + ".xml"))
            {
                string S;

                using (SQLiteConnection cn = new SQLiteConnection("Data Source=C:\\Users\\Public\\SharedLibrary\\" + Database + ".xml;Version=3"))
                {
                    cn.Open();

                    using (SQLiteCommand cmd = cn.CreateCommand())
                    {
                        cmd.CommandText = commandText;
                        cmd.CommandType = CommandType.Text;
                        if (parameters != null)
                        {
                            cmd.Parameters.AddRange(parameters);
                        }
                        // If the query matches no row, ExecuteScalar returns null and ToString
                        // throws. The callers in DrawFreeLight catch that exception.
                        S = cmd.ExecuteScalar().ToString();
                        cmd.ExecuteNonQuery();
                    }
                    cn.Close();
                }

                return S;
            }
            else
            {
                return null;
            }
        }
    }
}
