/*
 * Builds a table of parameter values for selected devices and lets the user place it in model
 * space. DrawTable fills a string grid whose first row holds parameter names and whose first
 * column holds device names, looking up each value in the SQLite parameters file. It then copies
 * the grid into a Table entity, sizes the columns with GetWidth and drags the table with a jig.
 * The table is appended to model space only when the drag ends with OK.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Scheme_Manager.Attributes.Classes;
using Scheme_Manager.TableJig;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;



namespace Scheme_Manager.Attributes.Drawing
{
    public static class Table
    {
        /// <summary>
        /// Returns the longest string length, in characters, found in the given column across all
        /// rows; a column of empty strings gives 0.
        /// </summary>
        private static double GetWidth(int column, string[,] str)
        {
            int max = 0;
            for (int i = 0; i < str.GetLength(0); i++)
            {
                string s = str[i, column];
                if (s.Length > max)
                    max = s.Length;
            }
            return max;
        }

        public static void DrawTable(List<string> selectedParameters, List<string> selectedDevices, string attributesPath)
        {
            Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
            if (doc == null) return;
            Database db = doc.Database;
            Editor editor = doc.Editor;
            
            Teigha.DatabaseServices.Table table = new Teigha.DatabaseServices.Table();
            table.TableStyle = db.Tablestyle;
            // The counts are read before the inserts below, so the +1 leaves room for the header
            // row and header column.
            table.NumRows = selectedDevices.Count+1;
            table.NumColumns = selectedParameters.Count+1;
            table.SetRowHeight(3);
            table.SetTextHeight(2, 1);
            // The caller's lists gain a leading empty entry here, which becomes the top-left
            // corner cell; row 0 and column 0 of the grid are headers.
            selectedDevices.Insert(0, "");
            selectedParameters.Insert(0, "");
            string[,] table_contents = new string[selectedDevices.Count, selectedParameters.Count];
            for (int col = 0; col < selectedParameters.Count; col++)
            {
                table_contents[0, col] = selectedParameters.ElementAt(col);
            }
            for (int row = 1; row < selectedDevices.Count; row++)
            {
                for(int col = 0; col < selectedParameters.Count; col++)
                {
                    if(col == 0)
                    {
                        table_contents[row, col] = selectedDevices.ElementAt(row);
                        
                    }
                    else
                    {
                        // The device's rows are queried again for every parameter column, with
                        // single quotes doubled inside the sysname literal.
                        List<Classes.ProjectAttribute> pa = SoftDatabase.ReturnProjectAttributes("Data Source=" + attributesPath + "\\GalririoParameters.sqlite3", string.Format("SELECT * FROM Devices WHERE sysname='{0}'", (selectedDevices.ElementAt(row) ?? "").Replace("'", "''")));
                        if(pa.Count > 0)
                        {
                            try
                            {
                                // The value comes from the first row whose ParameterForeign equals
                                // the column's parameter name; if there is no such row, First
                                // throws and the cell is left blank.
                                table_contents[row, col] = pa.Where(x => x.ParameterForeign == selectedParameters.ElementAt(col)).First().Value;
                            }
                            catch(Exception ex)
                            {
                                table_contents[row, col] = "";
                            }
                        }
                        else
                        {
                            table_contents[row, col] = "";
                        }
                        
                    }
                }
            }
            for(int r = 0;r < selectedDevices.Count; r++)
            {
                for(int c = 0; c < selectedParameters.Count; c++)
                {
                    // Column width is 1.7 units per character of the longest cell plus 10, so a
                    // longest entry of 10 characters gives 27; it is set again on every row with
                    // the same result.
                    table.SetColumnWidth(c, 1.7 * GetWidth(c, table_contents) + 10);
                    table.SetTextHeight(r, c, 2.5);
                    table.SetTextString(r, c, table_contents[r, c]);
                    table.SetAlignment(r, c, CellAlignment.MiddleCenter);
                }
            }

            Row row1 = table.Rows[0];

            // The table style may merge the top row into a title; unmerging keeps the parameter
            // names in separate cells.
            if (row1.IsMerged == true)
            {
                table.UnmergeCells(row1);
            }

            // GenerateLayout applies the sizes and contents before the jig displays the table.
            table.GenerateLayout();
            using (doc.LockDocument())
            {
                TableJig.TableJig tableJig = new TableJig.TableJig(table);
                PromptResult pr = editor.Drag(tableJig);
                // On any other drag result the table is never added to the drawing.
                if (pr.Status == PromptStatus.OK)
                {
                    using (Transaction acTrans = doc.TransactionManager.StartTransaction())
                    {
                        BlockTable acBlkTbl = (BlockTable)acTrans.GetObject(doc.Database.BlockTableId, OpenMode.ForRead);
                        BlockTableRecord acBlkTblRec = (BlockTableRecord)acTrans.GetObject(acBlkTbl[BlockTableRecord.ModelSpace], OpenMode.ForWrite);
                        acBlkTblRec.AppendEntity(tableJig.GetEntity());
                        acTrans.AddNewlyCreatedDBObject(tableJig.GetEntity(), true);
                        acTrans.Commit();
                    }
                }
            }
            doc.Editor.UpdateScreen();

        }
    }
}
