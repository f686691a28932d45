using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits;
using Connector = Scheme_Manager.BELDAVIOLight.Additional.Connector;
using Device = Scheme_Manager.BELDAVIOLight.Additional.Device;

namespace BELDAVIO
{
    /// <summary>
    /// Draws a device's block preview on a canvas: the border with manufacturer and model, and one
    /// row per connector with its stub and text, inputs on the left and outputs on the right.
    /// Rows are 15 px apart and start 30 px down, below the header, as the Add Space row buttons
    /// beside the preview do.
    /// </summary>
    public static class CanvasClass
    {
        private const double RowHeight = 15;
        private const double Left = 40;
        private const double Width = 220;
        private const double Stub = 20;
        private const double Top = 30;

        /// <summary>
        /// Preview for the BELDAVIO window: only the connectors of the checked signal types, one row
        /// per connector unit.
        /// </summary>
        public static void CanvasDraw(Device dv, Canvas canvas, List<string> typeOfSignal)
        {
            Draw(dv, canvas, Expand(BlockCalculations.GetConnectors(dv.INs, typeOfSignal)),
                Expand(BlockCalculations.GetConnectors(dv.OUTs, typeOfSignal)));
        }

        /// <summary>
        /// Preview for Add Space: every connector, SPACE rows as gaps, one row per entry; the
        /// signal list is refilled with the layers that the device uses.
        /// </summary>
        public static void CanvasDrawAddSpace(Device dv, Canvas canvas, List<string> typeOfSignal)
        {
            List<Connector> ins = BlockCalculations.GetConnectors(dv.INs, new List<string>());
            List<Connector> outs = BlockCalculations.GetConnectors(dv.OUTs, new List<string>());
            typeOfSignal.Clear();
            typeOfSignal.AddRange(ins.Concat(outs).Where(x => x.ConnectorInfo != "SPACE").Select(x => x.Layer).Distinct());
            Draw(dv, canvas, ins, outs);
        }

        private static List<Connector> Expand(List<Connector> connectors)
        {
            List<Connector> rows = new List<Connector>();
            foreach (Connector conn in connectors)
            {
                int quantity = Convert.ToInt32(conn.Quantity);
                for (int j = 0; j < quantity; j++)
                {
                    rows.Add(new Connector { Layer = conn.Layer, Quantity = "1", ConnectorInfo = conn.ConnectorInfo,
                        Description = quantity > 1 ? conn.Description + " " + (j + 1).ToString("D2") : conn.Description });
                }
            }
            return rows;
        }

        private static void Draw(Device dv, Canvas canvas, List<Connector> ins, List<Connector> outs)
        {
            canvas.Children.Clear();
            int rows = Math.Max(ins.Count, outs.Count);
            double height = Top + rows * RowHeight + RowHeight / 2;
            canvas.Height = height + 10;

            canvas.Children.Add(new Rectangle { Width = Width, Height = height, Stroke = Brushes.Black });
            Canvas.SetLeft(canvas.Children[0], Left);
            AddText(canvas, dv.Manufacturer, Left, 2, Width, true);
            AddText(canvas, dv.Model, Left, 14, Width, true);

            DrawSide(canvas, ins, true);
            DrawSide(canvas, outs, false);
        }

        private static void DrawSide(Canvas canvas, List<Connector> connectors, bool left)
        {
            for (int i = 0; i < connectors.Count; i++)
            {
                Connector conn = connectors[i];
                if (conn.ConnectorInfo == "SPACE" && conn.Description == "SPACE")
                    continue;
                double y = Top + i * RowHeight + RowHeight / 2;
                double x = left ? Left : Left + Width;
                canvas.Children.Add(new Line { X1 = x, Y1 = y, X2 = left ? x - Stub : x + Stub, Y2 = y, Stroke = Brushes.Black });
                AddText(canvas, conn.ConnectorInfo, left ? 0 : x + 2, y - 12, Stub, false);
                AddText(canvas, conn.Description, left ? x + 3 : x - Width / 2 - 3, y - 7, Width / 2, false);
            }
        }

        private static void AddText(Canvas canvas, string text, double x, double y, double width, bool centred)
        {
            TextBlock tb = new TextBlock { Text = text, FontSize = 9, Width = width, TextAlignment = centred ? System.Windows.TextAlignment.Center : System.Windows.TextAlignment.Left };
            canvas.Children.Add(tb);
            Canvas.SetLeft(tb, x);
            Canvas.SetTop(tb, y);
        }
    }
}
