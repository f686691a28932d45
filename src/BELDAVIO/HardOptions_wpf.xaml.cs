/*
 * Lets the user pick hardware options for one manufacturer and model and passes their combined
 * effect on through shared helper classes. The constructor loads the available options into a list
 * together with their comments, and Add and Remove build up a selection. Save looks up each
 * selected option in a SQLite database, chains the input and output connectors through
 * Change_In_Out, and forwards mode strings other than No, the option names and the summed power.
 * It then closes the window. getIns and getOuts return the connectors as they stand after Save.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using Scheme_Manager;
using System.Data.SQLite;
using System.Data;
using System.Collections.Generic;

using BELDAVIO.Additional;
using HardOption = Scheme_Manager.BELDAVIOLight.Additional.HardOption;

namespace BELDAVIO
{
    
    public partial class HardOptions_wpf : Window
    {
        private List<string> list_hard_options = new List<string>();
        /// <summary>
        /// Most state is static, so every instance shares it and the connectors and database name
        /// set by the last constructor call stay in place.
        /// </summary>
        private static string OptName, manuf, model_opt, fullstring, fullstring1;
        private static Teigha.DatabaseServices.BlockTableRecord btr1;
        private static Teigha.DatabaseServices.Transaction tr1;
        private Teigha.DatabaseServices.BlockReference insert1;
        private static double height;
        private static string Database1,Connectors_In1,Connectors_Out1,mod;
        private static double power,fullpower;
        private static string sysname;



        

        /// <summary>
        /// HardOptions constructor
        /// </summary>
        /// <param name="manufacturer">Manufacturer</param>
        /// <param name="model">Model of device</param>
        /// <param name="Database">Database</param>
        /// <param name="Connectors_In">Input connectors</param>
        /// <param name="Connectors_Out">Output connectors</param>
        public HardOptions_wpf(string manufacturer, string model, string Database, string Connectors_In, string Connectors_Out)
        {
            InitializeComponent();
            manuf = manufacturer;
            model_opt = model;
            // The manufacturer name is also used as the database name, and Save opens a file named
            // after it.
            Database1 = manufacturer;
            Connectors_In1 = Connectors_In;
            Connectors_Out1 = Connectors_Out;
            
            SelectedOptionsTextBox.Items.Clear();

            //полчение доступных опций в listbox
            FillDataCombo(manufacturer, model, Database1);



         

        }

        /// <summary>
        /// fill possible options
        /// </summary>
        private void FillDataCombo(string manufacturer, string model, string Database1)
        {
            // The returned options feed both the list, which shows only their names, and the
            // description lookups kept in _hol.
            List<HardOption> hol = SQLite.GetHardOptions(manufacturer, model);

            PossibleOptionsListBox.ItemsSource = hol.Select(x => x.OptName).ToList();

            ManufModel.Text = manufacturer + " " + model;
            _hol = hol;
        }


        private List<HardOption> _hol;
        private List<HardOption> _holSel;

        private void PossibleOptionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) { DescriptionTextBox.Text = string.Empty; return; }
            // If several options share a name, the comment of the first one is shown.
            DescriptionTextBox.Text = _hol.Where(x => x.OptName == PossibleOptionsListBox.SelectedItem.ToString()).Select(x => x.Comment).FirstOrDefault();
        }

        private void AddBTN_Click(object sender, RoutedEventArgs e)
        {
            if (PossibleOptionsListBox.SelectedItem == null) return;
            // The same option can be added more than once; Save then processes each copy and adds
            // its power again.
            SelectedOptionsTextBox.Items.Add(PossibleOptionsListBox.SelectedItem.ToString());
        }

        private void RemoveBTN_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedOptionsTextBox.SelectedIndex < 0) return;
            SelectedOptionsTextBox.Items.RemoveAt(SelectedOptionsTextBox.SelectedIndex);
        }

        private void SaveBTN_Click(object sender, RoutedEventArgs e)
        {
            //создание листа мощности
            List<double> list_power = new List<double>();

            //если количество выбранных опций = 0, то соответственно меняем коннекторы на "No"
            if (SelectedOptionsTextBox.Items.Count == 0)
            {
                // With nothing selected the loop below does nothing, so this call is the only
                // connector update and the total power comes out as 0.
                Change_In_Out.setConn(Connectors_In1, Connectors_Out1, "No", "No");
               
            }

            for (int i = 0; i < SelectedOptionsTextBox.Items.Count; i++)
            {
                var select_temp_item = SelectedOptionsTextBox.Items[i].ToString();

                //return database and connect with it
                using (var mySQLiteConnection = new SQLiteConnection(@"Data Source=C:\Users\Public\SharedLibrary\" + Database1 + ".xml;Version=3"))
                {
                    mySQLiteConnection.Open();
                    //create SQL commands
                    using (SQLiteCommand cmd = mySQLiteConnection.CreateCommand())
                    {
                        //Здесь делаем запрос
                        cmd.CommandText = "select INs || '?' || OUTs || '?' || Mod || '?' || Power  from Options_Hard WHERE upper(Model) =  @model AND upper(OptName) = @optName ORDER BY Manufacturer";
                        // Model and option name are upper-cased on both sides, so the match
                        // ignores case. When several rows match, ExecuteScalar returns the first
                        // one in Manufacturer order, with its four columns joined by ? into one
                        // string.
                        cmd.Parameters.AddWithValue("@model", model_opt.ToUpper());
                        cmd.Parameters.AddWithValue("@optName", select_temp_item.ToUpper());
                        cmd.CommandType = CommandType.Text;

                        string ComboValue = (cmd.ExecuteScalar()).ToString();
                        cmd.ExecuteNonQuery();

                        // The split parts follow the select list: INs, OUTs, Mod, then Power.
                        // Commas in Power become dots before XmlConvert parses it, so 1,5 and 1.5
                        // both give 1.5 whatever the machine's culture.
                        string[] fields = ComboValue.Split('?');


                        string inss = fields[0];
                        string outss = fields[1];
                        //выбор мощности
                        power = XmlConvert.ToDouble(fields[3].Replace(",","."));
                        //добавление в лист
                        list_power.Add(power);
                        //выбор мода
                        mod = fields[2];

                        // Only a mode other than No goes to ChangeVariable. Both branches then
                        // pass the current connectors plus this option's INs and OUTs to
                        // Change_In_Out and read the result back, so each option builds on the
                        // connectors left by the one before.
                        if(!mod.Equals("No"))
                        {
                            ChangeVariable.setValueString(mod);
                            
                            Change_In_Out.setConn(Connectors_In1, Connectors_Out1, inss, outss);
                            Connectors_In1 = Change_In_Out.getConn_In();
                            Connectors_Out1 = Change_In_Out.getConn_Out();

                        }
                        else
                        {
                            Change_In_Out.setConn(Connectors_In1, Connectors_Out1, inss, outss);
                            Connectors_In1 = Change_In_Out.getConn_In();
                            Connectors_Out1 = Change_In_Out.getConn_Out();
                         
                        }
                        

                    }
                    mySQLiteConnection.Close();

                }



                //передача sysname
                ChangeVariable.setValueSysname(sysname);
                fullpower = 0;
                //лист опций на вывод
                ToList.setList(select_temp_item);


                

            }
            //велчина мощности на вхождение переменной
            fullpower = list_power.Sum();
            // The total is the sum over every selected entry: options with power 1.5 and 2 give
            // 3.5.
            ChangeVariable.setValueDouble(fullpower);
            
            Close();


        }

        //получение коннекторов
        public string getIns()
        {
            // Returns the connectors as chained by Save, or the constructor's values if Save has
            // not run.
            return Connectors_In1;
        }

        public string getOuts()
        {
            return Connectors_Out1;
        }

        private void SelectedOptionsTextBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            
        }


    }
}
