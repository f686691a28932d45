/*
 * Thin helpers over System.Data.SQLite. Each call opens its own connection from the given
 * connection string, runs one SQL text command, and closes the connection. The methods differ only
 * in the result: nothing, a single string, or one column of every row.
 */
using System;
using System.Collections.Generic;

using System.Data.SQLite;

namespace raldadex.SQLite
{
    public static class SQLiteMethods
    {
        /// <summary>
        /// Runs a statement whose result rows are not needed, such as an insert or update.
        /// </summary>
        public static void RunQuery(string connection, string command)
        {
            using (SQLiteConnection con = new SQLiteConnection(connection))
            {
                con.Open();
                using (SQLiteCommand sqlCommand = con.CreateCommand())
                {
                    sqlCommand.CommandText = command;
                    sqlCommand.CommandType = System.Data.CommandType.Text;
                    sqlCommand.ExecuteNonQuery();
                }
                con.Close();
            }
        }

        public static string ReturnValue(string connection, string command)
        {
            string result;
            using (SQLiteConnection con = new SQLiteConnection(connection))
            {
                con.Open();
                using (SQLiteCommand sqlCommand = con.CreateCommand())
                {
                    sqlCommand.CommandText = command;
                    sqlCommand.CommandType = System.Data.CommandType.Text;
                    // ExecuteScalar gives the first column of the first row. When there are no
                    // rows it returns null, which Convert.ToString turns into an empty string.
                    result = Convert.ToString(sqlCommand.ExecuteScalar());
                }
                con.Close();
            }

            return result;
        }

        /// <summary>
        /// Reads the column named by whatToParse from every row, in reader order; a NULL value
        /// becomes an empty string.
        /// </summary>
        public static List<string> ReturnList(string connection, string command, string whatToParse)
        {
            List<string> x = new List<string>();

            using (SQLiteConnection con = new SQLiteConnection(connection))
            {
                con.Open();
                using (SQLiteCommand sqlCommand = con.CreateCommand())
                {
                    sqlCommand.CommandText = command;
                    sqlCommand.CommandType = System.Data.CommandType.Text;
                    SQLiteDataReader rdr = sqlCommand.ExecuteReader();
                    while (rdr.Read())
                    {
                        x.Add(Convert.ToString(rdr[whatToParse]));
                    }
                    con.Close();
                    // Returning inside the using blocks still disposes the command and connection.
                    return x;
                }

            }
            
        }

    }
}
