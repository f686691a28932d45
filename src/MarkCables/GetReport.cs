/*
 * Shows a Windows Forms save dialog that offers only .xls files, and returns the chosen path or an
 * empty string when the dialog ends in any result other than OK.
 */
using System.Windows;
using System.Windows.Forms;

namespace MarkCables
{
    public class GetReport
    {
        public string SaveFileAs()
        {
            SaveFileDialog SaveFileDialog = new SaveFileDialog();

            SaveFileDialog.Filter = "Excel (*.xls)|*.xls";
            SaveFileDialog.AddExtension = true;
  
            DialogResult dr = SaveFileDialog.ShowDialog();

            if (dr == System.Windows.Forms.DialogResult.OK)
            {
                string fileName = SaveFileDialog.FileName;

                return (fileName);
            }
            else
                return ("");
        }
    }
}
