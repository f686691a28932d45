/*
 * Event handlers for the main window's device-tools controls. The master check box switches all
 * import signal-type boxes and custom layers together, and the individual type boxes trigger a
 * redraw of the block preview canvas. Block width, space height and the first/last-space choice
 * are written both to SharedData and to the persisted user settings. Other buttons open helper
 * windows, and one copies a selection in the active drawing by a picked displacement, renaming the
 * copied blocks' name attributes. The update check downloads a version string on a worker thread
 * and compares it with the text of the version label. Most buttons that open another window hide
 * this one first and show it again afterwards.
 */
using BELDAVIO.Additional;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Bricscad.Runtime;
using System;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Application = System.Windows.Application;
using ixsato;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.BELDAVIO;
using ixsato.SHARED;
using System.Threading.Tasks;
using ixsato.Containers;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment;


namespace BELDAVIO
{
    /// <summary>
    /// Interaction logic for BELDAVIO_wpf.xaml
    /// </summary>
    public partial class BELDAVIO_wpf : Window
    {
        /// <summary>
        /// Mirrors the master check box onto all fourteen import signal-type boxes and onto every
        /// custom layer listed in CustomLayerComboBox3.
        /// </summary>
        private void SelectAllImportExcelSMCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so comparing it with true sends both the unchecked and the
            // indeterminate state to the clearing branch.
            if(SelectAllImportExcelSMCheckBox.IsChecked == true)
            {
                VideoDigitalImportExcelSMCheckBox.IsChecked = true;
                AudioDigitalImportExcelSMCheckBox.IsChecked = true;
                VideoAnalogImportExcelSMCheckBox.IsChecked = true;
                AudioAnalogImportExcelSMCheckBox.IsChecked = true;
                NetworkImportExcelSMCheckBox.IsChecked = true;
                ControlImportExcelSMCheckBox.IsChecked = true;
                FibreImportExcelSMCheckBox.IsChecked = true;
                SyncImportExcelSMCheckBox.IsChecked = true;
                PowerSupplyImportExcelSMCheckBox.IsChecked = true;
                DataImportExcelSMCheckBox.IsChecked = true;
                PoeImportExcelSMCheckBox.IsChecked = true;
                RfImportExcelSMCheckBox.IsChecked = true;
                HybridImportExcelSMCheckBox.IsChecked = true;
                IntercomImportExcelSMCheckBox.IsChecked = true;
              
                // Custom layers are not check boxes, so they follow the master box through their
                // IsSelected flag, which keeps the layer list in step with the fixed signal types.
                foreach (CustomLayer customLayer in CustomLayerComboBox3.Items)
                {
                    customLayer.IsSelected = true;
                }
            }
            else
            {
                VideoDigitalImportExcelSMCheckBox.IsChecked = false;
                AudioDigitalImportExcelSMCheckBox.IsChecked = false;
                VideoAnalogImportExcelSMCheckBox.IsChecked = false;
                AudioAnalogImportExcelSMCheckBox.IsChecked = false;
                NetworkImportExcelSMCheckBox.IsChecked = false;
                ControlImportExcelSMCheckBox.IsChecked = false;
                FibreImportExcelSMCheckBox.IsChecked = false;
                SyncImportExcelSMCheckBox.IsChecked = false;
                PowerSupplyImportExcelSMCheckBox.IsChecked = false;
                DataImportExcelSMCheckBox.IsChecked = false;
                PoeImportExcelSMCheckBox.IsChecked = false;
                RfImportExcelSMCheckBox.IsChecked = false;
                HybridImportExcelSMCheckBox.IsChecked = false;
                IntercomImportExcelSMCheckBox.IsChecked = false;

                foreach (CustomLayer customLayer in CustomLayerComboBox3.Items)
                {
                    customLayer.IsSelected = false;
                }
            }
        }
        /// <summary>
        /// This window is closed rather than hidden, and the Kits window is opened modelessly, so
        /// control does not come back here when Kits closes.
        /// </summary>
        private void SubmitKitBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Kits kt = new Kits();
            kt.Show();
        }

        /// <summary>
        /// Checking and unchecking run the same two steps: the selected types are gathered again,
        /// then the canvas is redrawn from _dv and _typeOfSignal.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
            CanvasClass.CanvasDraw(_dv, BlockCanvas, _typeOfSignal);
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            GetSelectedTypes();
            CanvasClass.CanvasDraw(_dv, BlockCanvas, _typeOfSignal);
        }

        /// <summary>
        /// Parses the typed width with blockWidthConstant as the second argument and raises any
        /// smaller result to blockWidthConstant. Half of the width is stored, so typing 20 (if 20
        /// is not below the constant) sets SharedData.Length and the saved BlockWidth setting to
        /// 10.
        /// </summary>
        private void BlockWidthTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double BlockWidth = SQLite.GetDouble(BlockWidthTextBox.Text, blockWidthConstant);
            if (BlockWidth < blockWidthConstant)
            {
                BlockWidth = blockWidthConstant;
            }
            SharedData.Length = BlockWidth / 2;

            // The setting holds the half-width, the same value as SharedData.Length, not the width
            // the user typed.
            ixsato.Properties.Settings.Default.BlockWidth = BlockWidth / 2;
            ixsato.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The window is hidden while the MoveSysname object is built and shown again right after
        /// its constructor returns.
        /// </summary>
        private void MoveSysnameBtn_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            CreatePanel.MoveSysname moveSysname = new CreatePanel.MoveSysname("Move device attribute");
            Show();
        }

        /// <summary>
        /// Space height is floored at 4: typing 2 stores 4, while typing 6 stores 6, in
        /// SharedData.Height and in the saved setting alike.
        /// </summary>
        private void SpaceHeightTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            double SpaceHeight = SQLite.GetDouble(SpaceHeightTextBox.Text, 4);
            if(SpaceHeight < 4)
            {
                SpaceHeight = 4;
            }
            SharedData.Height = SpaceHeight;
            ixsato.Properties.Settings.Default.SpaceHeight = SpaceHeight;
            ixsato.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Copies the check box state into SharedData and the persisted AddFirstLastSpace setting,
        /// which is saved at once.
        /// </summary>
        private void AddFirstLastSpaceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            bool addFirstLastSpaceChecked = (bool)AddFirstLastSpaceCheckBox.IsChecked;
            SharedData.AddFLSpace = addFirstLastSpaceChecked;
            ixsato.Properties.Settings.Default.AddFirstLastSpace = addFirstLastSpaceChecked;
            ixsato.Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Once the prefix and suffix dialog is confirmed, asks for a base point, a target point
        /// and a selection. Each selected entity is then cloned and moved by target minus base.
        /// Block references get new attribute clones whose name tags take the prefix and suffix;
        /// MText and polylines are copied only when they carry none of the listed XData
        /// applications; clones of other entity types are not added to the drawing.
        /// </summary>
        private void ChangeAllSysnamesBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            PrefixSuffix prefixSuffix = new PrefixSuffix();

            if (prefixSuffix.ShowDialog() == true)
            {
                string prefix = prefixSuffix.GetPrefix();
                string suffix = prefixSuffix.GetSuffix();

                Document doc = Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument;
                Teigha.DatabaseServices.Database db = doc.Database;

                PromptPointOptions pPtOpts = new PromptPointOptions("Specify the base point for copying: ");
                PromptPointResult pPtRes = doc.Editor.GetPoint(pPtOpts);

                if (pPtRes.Status == PromptStatus.OK)
                {
                    Teigha.Geometry.Point3d basePoint = pPtRes.Value;

                    pPtOpts.Message = "Specify the target point for copying: ";

                    PromptPointResult pPtRes2 = doc.Editor.GetPoint(pPtOpts);

                    if (pPtRes2.Status == PromptStatus.OK)
                    {
                        Teigha.Geometry.Point3d targetPoint = pPtRes2.Value;
                        // The displacement is the vector from base to target: base (0,0,0) and
                        // target (100,50,0) move every copy by (100,50,0).
                        Teigha.Geometry.Vector3d displacement = targetPoint - basePoint;

                        // The handler runs from a WPF window rather than a command, so the
                        // document is locked before the database is written.
                        using (doc.LockDocument())
                        {
                            using (Teigha.DatabaseServices.Transaction tr = db.TransactionManager.StartTransaction())
                            {
                                // Open the Block table for read
                                Teigha.DatabaseServices.BlockTable acBlkTbl;
                                acBlkTbl = tr.GetObject(db.BlockTableId,
                                                                Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.BlockTable;

                                // Open the Block table record Model space for write
                                Teigha.DatabaseServices.BlockTableRecord acBlkTblRec;
                                acBlkTblRec = tr.GetObject(acBlkTbl[Teigha.DatabaseServices.BlockTableRecord.ModelSpace],
                                                                Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.BlockTableRecord;

                                // The selection is requested inside the open transaction, after
                                // model space has been opened for write, so all clones are
                                // appended to model space.
                                PromptSelectionOptions opts = new PromptSelectionOptions();
                                opts.MessageForAdding = "Choose the elements to copy.";

                                PromptSelectionResult selResult = doc.Editor.GetSelection(opts);

                                // A cancelled selection skips the loop, but the transaction is
                                // still committed, with nothing changed.
                                if (selResult.Status == PromptStatus.OK)
                                {
                                    Bricscad.EditorInput.SelectionSet selSet = selResult.Value;
                                    
                                    // Each source entity is opened for write and cloned. The clone
                                    // is a new object that is not yet in the database until it is
                                    // appended below.
                                    foreach (Teigha.DatabaseServices.ObjectId id in selSet.GetObjectIds())
                                    {
                                        Teigha.DatabaseServices.Entity ent = tr.GetObject(id, Teigha.DatabaseServices.OpenMode.ForWrite) as Teigha.DatabaseServices.Entity;
                                        Teigha.DatabaseServices.Entity copyEnt = ent.Clone() as Teigha.DatabaseServices.Entity;
                                      
                                        if (ent != null)
                                        {
                                            if (copyEnt != null)
                                            {
                                                // A block reference is appended before the
                                                // source's attributes are cloned onto it, so the
                                                // clone is in the database when they are appended.
                                                // It is moved only after the name attributes are
                                                // rewritten.
                                                if(copyEnt is Teigha.DatabaseServices.BlockReference blockRef)
                                                {
                                                    acBlkTblRec.AppendEntity(copyEnt);
                                                    tr.AddNewlyCreatedDBObject(copyEnt, true);

                                                    Teigha.DatabaseServices.BlockReference blockOldRef = ent as Teigha.DatabaseServices.BlockReference;

                                                    // The prefix and suffix go onto the clone's
                                                    // attributes, while the source block keeps its
                                                    // names. Each attribute of blockOldRef is cloned
                                                    // onto the copy first.
                                                    foreach (Teigha.DatabaseServices.ObjectId attId in blockOldRef.AttributeCollection)
                                                    {
                                                        Teigha.DatabaseServices.AttributeReference oldAttRef = tr.GetObject(attId, Teigha.DatabaseServices.OpenMode.ForRead) as Teigha.DatabaseServices.AttributeReference;
                                                        Teigha.DatabaseServices.AttributeReference attRef = oldAttRef.Clone() as Teigha.DatabaseServices.AttributeReference;
                                                      
                                                        if (attRef != null)
                                                        {   
                                                            blockRef.AttributeCollection.AppendAttribute(attRef);
                                                            tr.AddNewlyCreatedDBObject(attRef, true);
                                                            // Tags are compared exactly and case-sensitively.
                                                            // With prefix "A-" and suffix "-2", a SYSNAME of
                                                            // "CAM1" becomes "A-CAM1-2", while other attributes
                                                            // keep their cloned text.
                                                            if (attRef.Tag == "SYSNAME" || attRef.Tag == "PATCHNAME" || attRef.Tag == "TERMNAME" || attRef.Tag == "RACKNAME")
                                                            {
                                                                attRef.TextString = prefix + attRef.TextString + suffix;
                                                            }
                                                        }

                                                    }
                                                 
                                                    // The block is moved after its attributes were
                                                    // appended, so the attribute clones are carried
                                                    // along with it.
                                                    copyEnt.TransformBy(Teigha.Geometry.Matrix3d.Displacement(displacement));
                                                }
                                                else if (copyEnt is Teigha.DatabaseServices.MText mtextBlockRef)
                                                {
                                                    // MText carrying any of these three XData
                                                    // applications is left out of the copy; other MText
                                                    // is moved first and then appended.
                                                    if (mtextBlockRef.GetXDataForApplication("BELDAVIOMarkCablesReport") == null 
                                                        && mtextBlockRef.GetXDataForApplication("GALRIRIOCableTypes") == null 
                                                        && mtextBlockRef.GetXDataForApplication("BELDAVIOAdvancedCabling") == null)
                                                    {
                                                        copyEnt.TransformBy(Teigha.Geometry.Matrix3d.Displacement(displacement));
                                                        acBlkTblRec.AppendEntity(copyEnt);
                                                        tr.AddNewlyCreatedDBObject(copyEnt, true);
                                                    }
                                                }
                                                else if (copyEnt is Teigha.DatabaseServices.Polyline Poli)
                                                {
                                                    // Polylines are skipped when they carry either XData
                                                    // application; otherwise they are moved and appended
                                                    // like MText.
                                                    if (Poli.GetXDataForApplication("GALRIRIOLabelsBoundingBox") == null && Poli.GetXDataForApplication("BELDAVIOAdvancedCabling") == null)
                                                    {
                                                        copyEnt.TransformBy(Teigha.Geometry.Matrix3d.Displacement(displacement));
                                                        acBlkTblRec.AppendEntity(copyEnt);
                                                        tr.AddNewlyCreatedDBObject(copyEnt, true);
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            copyEnt.TransformBy(Teigha.Geometry.Matrix3d.Displacement(displacement));
                                            acBlkTblRec.AppendEntity(copyEnt);
                                            tr.AddNewlyCreatedDBObject(copyEnt, true);
                                        }

                                    }

                                }
                                
                                // Both the application and the editor screens are refreshed after
                                // commit so the new copies appear at once.
                                tr.Commit();
                                Bricscad.ApplicationServices.Application.UpdateScreen();
                                Bricscad.ApplicationServices.Application.DocumentManager.MdiActiveDocument.Editor.UpdateScreen();

                            }
                        }
                    }
                }
            }
            // This window is opened again as a modal dialog, so this handler does not return until
            // the user closes it.
            this.ShowDialog();
        }

        /// <summary>
        /// Compares the version label's text with the downloaded version string and either confirms
        /// the version is current or opens UpdateForm with the online version.
        /// </summary>
        private void UpdateBTN_Click(object sender, RoutedEventArgs e)
        {
            // 1) Read current version from the label
            string currentVersion = VersionLabel.Content.ToString().Trim();
            string clientVersion = currentVersion;

            // 2) URL of the version file
            const string versionFileUrl = "https://support.example/files/version.txt";

            try
            {
                // 3) Download the content of the link
                string onlineVersion = DownloadText(versionFileUrl);
                // Both strings are trimmed, so a trailing newline in the downloaded file is not a
                // difference. Any other mismatch opens UpdateForm, including a difference only in
                // letter case or an online version older than the local one.
                onlineVersion = onlineVersion.Trim();

                // 4) Comparison
                if (string.Equals(clientVersion, onlineVersion, StringComparison.Ordinal))
                {
                    // If there is no difference
                    System.Windows.Forms.MessageBox.Show(
                        "You are running the most up-to-date version of the software.",
                        "Version Check",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Information
                    );
                }
                else
                {
                    // If versions are different, show the form
                    var updateForm = new UpdateForm(onlineVersion);
                    // Any failure while downloading or comparing, such as a network error or a
                    // non-success HTTP status, is caught below and shown as an error message.
                    updateForm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(
                    $"Error while checking version:\n{ex.Message}",
                    "Error",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error
                );
            }
        }

        /// <summary>
        /// Fetches the body at url as a string and blocks the caller until it arrives.
        /// </summary>
        private static string DownloadText(string url)
        {
            // This sets the protocol process-wide, for every later ServicePointManager connection
            // too, not only for this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            // The request runs on a thread-pool task, so the awaited continuation does not need
            // the WPF UI thread that is blocked in GetResult, which avoids a deadlock. GetResult
            // rethrows the task's own exception rather than an AggregateException, so the caller's
            // catch sees the real error.
            return Task.Run(async () =>
            {
                using (var client = new HttpClient())
                {
                    return await client.GetStringAsync(url);
                }
            }).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Hides this window while the Containers window runs modally, then shows it again when
        /// that window closes.
        /// </summary>
        private void GalririoContainersBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            Containers galririoContainers = new Containers();
            galririoContainers.ShowDialog();
            Show();
           
        }

        /// <summary>
        /// The window is hidden only while the FreeOnlyConnectors object is constructed; Show runs
        /// as soon as the constructor returns.
        /// </summary>
        private void FreeOnlyConnectorsBTN_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            FreeOnlyConnectors blockSwaping = new FreeOnlyConnectors();
            Show();

        }
    }
}
