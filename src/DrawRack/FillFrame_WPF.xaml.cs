/*
 * Builds a modal frame picker from the active drawing. At construction it scans every block table
 * record for block references that carry FRAMENAME and FRAMEVIEW attributes, caches their
 * attribute values, and lists the distinct frame names alphabetically. Picking a name refills the
 * row and slot combo boxes with 1 up to the cached counts and enables Add. Add closes the dialog
 * only while a document is active. After the dialog returns true, the caller reads the choice
 * through the public getters; the name-based ones look the selected name up in the same cache and
 * assume a frame is selected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Teigha.Geometry;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Teigha.Colors;
using Application = Bricscad.ApplicationServices.Application;
using Bricscad.ApplicationServices;

namespace DrawRack
{
    /// <summary>
    /// Interaction logic for FillFrame_WPF.xaml
    /// </summary>
    public partial class FF : Window
    {
        /// <summary>
        /// Holds one entry per qualifying block reference, so the same frame name can appear
        /// several times, once per view; getListOfFramesViews fills it once before the window is
        /// built.
        /// </summary>
        private List<CheckFrame> CheckFrameList = new List<CheckFrame>();
        List<string> frameNames = new List<string>();

        public FF()
        {
            getListOfFramesViews();
            InitializeComponent();

            foreach (var p in CheckFrameList) { frameNames.Add(p.Check_FrameName); }
            // Collapses repeated names: frame A placed in a front view and a side view, plus frame
            // B, gives the list A, B.
            frameNames = frameNames.Distinct().OrderBy(x => x).ToList();
            ListOfFrames_Listbox.ItemsSource = frameNames;

        }

        private void getListOfFramesViews()
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;


            // With no active document the cache stays empty and the list box shows nothing.
            if (acDoc == null) return;
            Database acCurDb = acDoc.Database;
            HostApplicationServices hostApp = HostApplicationServices.Current;

            using (Transaction acTrans = acCurDb.TransactionManager.StartTransaction())
            {
                BlockTable acBlkTbl = acTrans.GetObject(acCurDb.BlockTableId, OpenMode.ForRead) as BlockTable;

                // Walks every block table record, including model space, paper spaces and block
                // definitions, so frames nested inside other blocks' definitions are found too.
                foreach (ObjectId acObjId in acBlkTbl)
                {
                    BlockTableRecord acBlkTblRec = acTrans.GetObject(acObjId, OpenMode.ForRead) as BlockTableRecord;
                    foreach (ObjectId id in acBlkTblRec)
                    {
                        DBObject acEnt = acTrans.GetObject(id, OpenMode.ForRead);
                        if (acEnt is BlockReference)
                        {
                            CheckFrame CheckFrameTemp = new CheckFrame();
                            // A Teigha exception while reading attributes is swallowed; whatever
                            // was filled in before it is still kept if name and view are set.
                            try
                            {

                                BlockReference currentFrame = (BlockReference)acEnt;
                                ObjectId blockDefId = currentFrame.ObjectId;
                                AttributeCollection attCol = currentFrame.AttributeCollection;
                                foreach (ObjectId objId in attCol)
                                {
                                    AttributeReference attRef = (AttributeReference)acTrans.GetObject(objId, OpenMode.ForRead);

                                    // Tags are matched exactly and case-sensitively; a repeated
                                    // tag overwrites the earlier value.
                                    if (attRef.Tag.Equals("FRAMENAME"))
                                    {
                                        CheckFrameTemp.Check_FrameName = attRef.TextString;
                                    }
                                    if (attRef.Tag.Equals("FRAMEVIEW"))
                                    {
                                        CheckFrameTemp.Check_FrameView = attRef.TextString;
                                    }
                                    if (attRef.Tag.Equals("SLOTS"))
                                    {
                                        CheckFrameTemp.Check_FrameSlots = attRef.TextString;
                                    }

                                    if (attRef.Tag.Equals("ROWS"))
                                    {
                                        CheckFrameTemp.Check_FrameRows = attRef.TextString;
                                    }

                                    if (attRef.Tag.Equals("SA"))
                                    {
                                        CheckFrameTemp.Check_FrameSA = attRef.TextString;
                                    }

                                    if (attRef.Tag.Equals("MODEL"))
                                    {
                                        CheckFrameTemp.Check_FrameModel = attRef.TextString;
                                    }

                                }
                            }
                            catch (Teigha.Runtime.Exception)
                            {
                            }

                            // Only references with both FRAMENAME and FRAMEVIEW become entries;
                            // slots, rows, SA and model may stay null.
                            if (CheckFrameTemp.Check_FrameName != null && CheckFrameTemp.Check_FrameView != null)
                            {
                                CheckFrameList.Add(CheckFrameTemp);
                            }

                        }
                    }
                }
                acTrans.Commit();
            }
        }

        public string getSelectedFrame()
        {
            // Throws if nothing is selected, so callers should use it only after the dialog
            // returned true.
            string selectedFrame = ListOfFrames_Listbox.SelectedItem.ToString();
            return selectedFrame;
        }

        public string getFrameModel()
        {
            string frameName = ListOfFrames_Listbox.SelectedItem.ToString();
            string frameModel = "";
            // The first cached entry with this name wins; with no match the empty string is
            // returned.
            foreach (CheckFrame item in CheckFrameList)
            {
                if (item.Check_FrameName == frameName)
                {
                    frameModel = item.Check_FrameModel;
                    break;
                }
            }
            return frameModel;
        }

        public int getSelectedFrameSlots()
        {
            string frameName = ListOfFrames_Listbox.SelectedItem.ToString();
            int frameSlots = 0;
            foreach (CheckFrame item in CheckFrameList)
            {
                if (item.Check_FrameName == frameName)
                {
                    // Convert.ToInt16 turns a null SLOTS value into 0 and throws on non-numeric
                    // text or values above 32767.
                    frameSlots = Convert.ToInt16(item.Check_FrameSlots);
                    break;
                }
            }
            return frameSlots;
        }

        public int getSelectedFrameRows()
        {
            string frameName = ListOfFrames_Listbox.SelectedItem.ToString();
            int frameRows = 0;
            foreach (CheckFrame item in CheckFrameList)
            {
                if (item.Check_FrameName == frameName)
                {
                    frameRows = Convert.ToInt16(item.Check_FrameRows);
                    break;
                }
            }
            return frameRows;
        }

        public string getSelectedFrameSA()
        {
            string frameName = ListOfFrames_Listbox.SelectedItem.ToString();
            string frameSA = "";
            foreach (CheckFrame item in CheckFrameList)
            {
                if (item.Check_FrameName == frameName)
                {
                    frameSA = item.Check_FrameSA;
                    break;
                }
            }
            return frameSA;
        }

        public int getSelectedSlot()
        {
            // The combo boxes hold "1" up to the frame's count, so this is the one-based slot
            // number; empty text throws FormatException.
            int frameSlots = Convert.ToInt32(CB_Slot.Text);
            return frameSlots;
        }
        public int getSelectedRow()
        {
            int frameRows = Convert.ToInt32(CB_Row.Text);
            return frameRows;
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            Document acDoc = Application.DocumentManager.MdiActiveDocument;

            // Without an active document the dialog stays open and DialogResult is not set.
            if (acDoc == null) return;
            

            DialogResult = true;
            Close();
        }

        private void ListOfFrames_Listbox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            CB_Row.Items.Clear();
            CB_Slot.Items.Clear();
            // Deselecting leaves SelectedItem null; the combo boxes then stay empty and Add is
            // disabled.
            if (ListOfFrames_Listbox.SelectedItem == null)
            {
                Add.IsEnabled = false;
                return;
            }
            string frameName = ListOfFrames_Listbox.SelectedItem.ToString();
            int frameRows = 1;
            int frameSlots = 1;

            // There is no break here, so when several entries share the name the last one sets the
            // counts, while the getters use the first; the defaults of 1 apply only if no entry
            // matches.
            foreach (CheckFrame item in CheckFrameList)
            {
                if (item.Check_FrameName == frameName)
                {
                    frameRows = Convert.ToInt16(item.Check_FrameRows);
                    frameSlots = Convert.ToInt16(item.Check_FrameSlots);
                }

            }
            // For example, ROWS "3" and SLOTS "12" give rows 1 to 3 and slots 1 to 12, each
            // preselected at 1.
            for (int i = 1; i <= frameRows; i++)
            {
                CB_Row.Items.Add(Convert.ToString(i));
            }
            for (int i = 1; i <= frameSlots; i++)
            {
                CB_Slot.Items.Add(Convert.ToString(i));
            }
            CB_Row.SelectedIndex = 0;
            CB_Slot.SelectedIndex = 0;
            // Add is enabled only when the frame has at least one row and one slot.
            Add.IsEnabled = frameRows > 0 && frameSlots > 0;
        }
    }
}
