/*
 * A window lists filter names supplied by the caller and, for the one clicked, zooms the active
 * drawing to that object's extents and selects it. Two dictionaries keyed by the same ObjectId
 * link a shown name to an extents box. The constructor stores them in static fields so the click
 * handler can look names up later, and it shows the first entry at once.
 */
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Application = Bricscad.ApplicationServices.Application;

namespace Scheme_Manager
{
    /// <summary>
    /// Interaction logic for SelectFilter.xaml
    /// </summary>
    public partial class SelectFilter : Window
    {
        /// <summary>
        /// Static, so opening a second window replaces the maps the first one reads.
        /// </summary>
        private static Dictionary<ObjectId, Extents3d> dictToSetViewLocal = new Dictionary<ObjectId, Extents3d>();
        private static Dictionary<ObjectId, string> dictToSelectFilterLocal = new Dictionary<ObjectId, string>();
        public SelectFilter(Dictionary<ObjectId, Extents3d> dictToSetView, Dictionary<ObjectId, string> dictToSelectFilter, string currentObject)
        {
            InitializeComponent();
            MainFilterSelect.Title = "Select Filter : " + currentObject;
            dictToSetViewLocal = dictToSetView;
            dictToSelectFilterLocal = dictToSelectFilter;
            FilterListBox.ItemsSource = dictToSelectFilter.Values;

            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            // ElementAt(0) throws on an empty dictionary, so callers must pass at least one entry.
            KeyValuePair<ObjectId, string> toFindSetView = dictToSelectFilterLocal.ElementAt(0);

            KeyValuePair<ObjectId, Extents3d> toSetView = dictToSetViewLocal.FirstOrDefault(t => t.Key == toFindSetView.Key);

            SetViewToBlock(toSetView.Key, toSetView.Value, ed);
        }

        /// <summary>
        /// Extents are in world coordinates but the view's centre and size are in display
        /// coordinates, so the extents are mapped first.
        /// </summary>
        private void SetViewToBlock(ObjectId id, Extents3d ext, Editor ed)
        {
            using (ViewTableRecord vtr = ed.GetCurrentView())
            {
                Matrix3d matWCS2DCS;
                // Builds the display-to-world matrix from the view's twist, target and direction.
                // Its inverse maps world points into the view plane.
                matWCS2DCS = Matrix3d.Rotation(-vtr.ViewTwist, vtr.ViewDirection, vtr.Target)
                * Matrix3d.Displacement(vtr.Target - Point3d.Origin)
                * Matrix3d.PlaneToWorld(vtr.ViewDirection);
                matWCS2DCS = matWCS2DCS.Inverse();

                ext.TransformBy(matWCS2DCS);
                // Doubling leaves a margin: extents 10 by 4 give a view 20 by 8, centred on their
                // midpoint.
                vtr.Width = (ext.MaxPoint.X - ext.MinPoint.X) * 2;
                vtr.Height = (ext.MaxPoint.Y - ext.MinPoint.Y) * 2;
                vtr.CenterPoint = new Point2d((ext.MaxPoint.X + ext.MinPoint.X) / 2.0,
                                                (ext.MaxPoint.Y + ext.MinPoint.Y) / 2.0);
                ed.SetCurrentView(vtr);
            }


            List<ObjectId> blockRefIdCol = new List<ObjectId>();
            blockRefIdCol.Add(id);
            // Pre-selects the object so it stays highlighted after the zoom.
            ed.SetImpliedSelection(blockRefIdCol.ToArray());
            blockRefIdCol.Clear();
        }

        private void FilterListBox_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            Database db = doc.Database;
            Editor ed = doc.Editor;

            if (FilterListBox.SelectedItem == null)
                return;

            string selectedFilter = FilterListBox.SelectedItem.ToString();

            // Matching is on the shown text, so if two entries share a name the first one found
            // wins. With no match the lookup returns a default pair.
            KeyValuePair<ObjectId, string> toFindSetView = dictToSelectFilterLocal.FirstOrDefault(t => t.Value.Equals(selectedFilter));

            KeyValuePair<ObjectId, Extents3d> toSetView = dictToSetViewLocal.FirstOrDefault(t => t.Key == toFindSetView.Key);

            SetViewToBlock(toSetView.Key, toSetView.Value, ed);
        }

        private void FilterListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }
    }
}
