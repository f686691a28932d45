/*
 * Keeps values in static fields so one part of the plugin can store them and another can read them
 * later. ChangeVariable holds a string, a number, a system name and a string list, each with get,
 * set and purge methods. Change_In_Out merges current and new input and output connector names and
 * keeps the result until the next setConn call. The state is shared by the whole process and lasts
 * until it is overwritten or purged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using Teigha.Runtime;
using Teigha.DatabaseServices;
using Bricscad.Windows;
using Document = Bricscad.ApplicationServices.Document;

namespace Scheme_Manager
{
    static class ChangeVariable
    {
        private static string Value_String;
        private static double Value_Double;

        private static string Value_Sysname;
        private static List<string> Value_SO;

        //Получение и установка Value_String
        public static string getValueString()
        {
            return Value_String;
        }

        public static void setValueString(string from_outer_class_string)
        {
            Value_String = from_outer_class_string;
        }

        public static void purgeValueString()
        {
            // Purging stores the text "No" rather than null, the same marker Change_In_Out treats
            // as no value.
            Value_String = "No";
        }

        //Получение и установка Value_Double
        public static double getValueDouble()
        {
            return Value_Double;
        }

        public static void setValueDouble(double from_outer_class_double)
        {
            Value_Double = from_outer_class_double;
        }

        public static void purgeValueDouble()
        {
            Value_Double = 0;
        }
        //===================

        //Получение и установка Value_Sysname
        public static string getValueSysname()
        {
            return Value_Sysname;
        }

        public static void setValueSysname(string from_outer_class_sysname)
        {
            Value_Sysname = from_outer_class_sysname;
        }

        public static void purgeValueSysname()
        {
            Value_Sysname = "No";
        }

        public static List<string> getValueSO()
        {
            return Value_SO;
        }

        public static void setValueSO(List<string> from_outer_class_string_SO)
        {
            // The list reference itself is stored, not a copy, so purgeValueSO clears the caller's
            // list too.
            Value_SO = from_outer_class_string_SO;
        }

        public static void purgeValueSO()
        {
            // Before any setValueSO call the field is null, so getValueSO returns null and this
            // purge does nothing.
            if (Value_SO != null) Value_SO.Clear();
        }
    }

    static class Change_In_Out
    {
        private static string Connector_in_r;
        private static string Connector_out_r;
        public static void setConn(string Connector_In, string Connector_Out, string temp_in, string temp_out)
        {
            // On each side "No" means no connector. If both values are "No" the result is "No",
            // and if one is "No" the other is kept. Otherwise they are joined with one backslash,
            // so "BNC" and "XLR" give "BNC\XLR". The test is a substring match, so any text
            // containing "No" counts as empty.
            if (Connector_In.Contains("No"))
            {
                if (temp_in.Contains("No")) Connector_In = "No";
                else
                {
                    Connector_In = temp_in;
                }
            }
            else
            {
                if (temp_in.Contains("No")) Connector_In = Connector_In;
                else Connector_In = Connector_In + "\\" + temp_in;
            }
            // The parameters are local copies; only these static fields carry the merged result
            // out, through getConn_In and getConn_Out.
            Connector_in_r = Connector_In;


            if (Connector_Out.Contains("No"))
            {
                if (temp_out.Contains("No")) Connector_Out = "No";
                else
                {
                    Connector_Out = temp_out;
                }
            }
            else
            {
                if (temp_out.Contains("No")) Connector_Out = Connector_Out;
                else Connector_Out = Connector_Out + "\\" + temp_out;
            }
            Connector_out_r = Connector_Out;
        }

        public static string getConn_In()
        {
            return Connector_in_r;
        }
        public static string getConn_Out()
        {
            return Connector_out_r;
        }
    }
}
