/*
 * Lets the user pick one block reference and redraws that device showing only the connectors that
 * no cable uses yet. Inside a read transaction it checks the block type and reads the attributes:
 * the two attribute lists, MODEL, SYSNAME, LOCATION and IP. It then gets the device record and the
 * option data from SQLite. Under a document lock it adds the options' connectors to the device's
 * IN/OUT strings and expands every multi-quantity connector into numbered single ones. It removes
 * each connector that a cable list item with the same sysname names, rebuilds the strings and
 * hands the device to DrawDevice.
 */
using BELDAVIO.Additional;
using Bricscad.ApplicationServices;
using Bricscad.DatabaseServices;
using Bricscad.EditorInput;
using Scheme_Manager.CableList;
using System;
using System.Collections.Generic;
using System.Linq;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Teigha.Transactions;
using ixsato.SHARED;
using ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits;
using BELDAVIO;
using System.Windows;
using Application = Bricscad.ApplicationServices.Application;
using Device = Scheme_Manager.BELDAVIOLight.Additional.Device;
using Connector = Scheme_Manager.BELDAVIOLight.Additional.Connector;

namespace ixsato.BELDAVIO_ChF_ChK_BlockAlignment.BELDAVIO
{
    public class FreeOnlyConnectors
    {
        public FreeOnlyConnectors()
        {
            double length = SharedData.Length;
            Device devFormDrawing = new Device();
            List<string> HardOptions = new List<string>();
            List<string> SoftOptions = new List<string>();

            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null)
                return;
            Database db = doc.Database;
            Editor ed = doc.Editor;
            PromptEntityOptions peo = new PromptEntityOptions("\nSelect GALRIRIO's block");
            // Restrict the prompt to block references only
            peo.SetRejectMessage("You should choose BELDAVIO block");
            // Only BlockReference and its subclasses pass the pick, so a dynamic block arrives as
            // a BlockReference and its attributes stay readable.
            peo.AddAllowedClass(typeof(BlockReference), true);
            peo.AllowObjectOnLockedLayer = true;

            // Get the result of the prompt
            PromptEntityResult per = ed.GetEntity(peo);

            if (per.Status != PromptStatus.OK)
                return;
            List<string> listIn = new List<string>();
            List<string> listOut = new List<string>();

            using (Transaction trx = db.TransactionManager.StartTransaction())
            {
                // When I select block it may be dynamic block, so I should use BlockReference 
                // in trx.GetObject BlockTableRecord will work, but can not give necessary data into Device object properties 
                BlockReference blkRef = trx.GetObject(per.ObjectId, OpenMode.ForRead) as BlockReference;
                // If the pick is not the expected block type, the method stops after showing a
                // message and draws nothing.
                bool checkGALRIRIO = StaticGeometry.CheckTypeOfAddSpaceBlockReference(blkRef);
                if (!checkGALRIRIO)
                {
                    trx.Commit();
                    trx.Dispose();
                    MessageBox.Show("\nYou did not select GALRIRIO block.");
                    return;
                }
                // The true/false flag chooses which attribute list is read; listIn drives the
                // option lookups below, and both lists are stored on the device at the end.
                listIn = StaticGeometry.GetAttributeReferenceValue(blkRef, true);
                listOut = StaticGeometry.GetAttributeReferenceValue(blkRef, false);
                string model = StaticGeometry.GetAttributeReferenceValue(blkRef, "MODEL");
                if (!string.IsNullOrEmpty(model))
                {
                    // The first space-separated word of MODEL becomes the manufacturer and the
                    // rest becomes the model, e.g. "ABC X200 Pro" gives "ABC" and "X200 Pro"; a
                    // one-word MODEL gives an empty model because GetRange(1, 0) is empty.
                    devFormDrawing.Manufacturer = model.Split(' ').ElementAt(0);
                    List<string> modelSplit = model.Split(' ').ToList().GetRange(1, model.Split(' ').Length - 1);
                    devFormDrawing.Model = string.Join(" ", modelSplit);
                    devFormDrawing.Sysname = StaticGeometry.GetAttributeReferenceValue(blkRef, "SYSNAME");
                    devFormDrawing.Location = StaticGeometry.GetAttributeReferenceValue(blkRef, "LOCATION");
                    devFormDrawing.IP = StaticGeometry.GetAttributeReferenceValue(blkRef, "IP");
                }
                else
                {
                    // A block without a MODEL value ends the command silently, since no database
                    // lookup is possible.
                    trx.Commit();
                    return;
                }
                trx.Commit();
            }

            var HardOptionsList = new List<string>();
            var SoftOptionsList = new List<string>();
            Device devFromDB = SQLite.GetDeviceInfo(devFormDrawing.Manufacturer, "Full_Table",
                    devFormDrawing.Manufacturer, devFormDrawing.Model);
            foreach (string option in listIn)
            {
                // "No" is the value that marks an option with no connectors on that side; the
                // option's INs go to HardOptionsList and its OUTs go to SoftOptionsList.
                string ins2 = SQLite.GetHardOption(devFormDrawing.Manufacturer, option).INs;
                if (ins2 != "No")
                {
                    HardOptionsList.Add(ins2);
                }
                string outs2 = SQLite.GetHardOption(devFormDrawing.Manufacturer, option).OUTs;
                if (outs2 != "No")
                {
                    SoftOptionsList.Add(outs2);
                }
            }
            using (doc.LockDocument())
            {
                CableListViewModel cableListViewModel = new CableListViewModel();
                // This filter is deferred, so CableListsItems is only enumerated in the removal
                // loop below, inside the lock.
                var filteredCableListsIn = cableListViewModel.CableListsItems.Where(x => x.SysnameIn == devFormDrawing.Sysname);
                // this block added in order first view OTHER block,
                // because INs and OUTs of OTHER can be a few, so parsing by '\' and use model.INs or OUTs --> we get not what we wailed to see
                if (HardOptionsList.Count > 0)
                {
                    // add parsing '\'
                    devFromDB.INs = devFromDB.INs + '\\' + String.Join("\\", HardOptionsList);
                }
                // Option connector strings are appended to the device's own strings with a
                // backslash separator, e.g. INs "A" plus options ["B","C"] gives "A\B\C", so
                // GetConnectors parses them together.
                if (SoftOptionsList.Count > 0)
                {
                    devFromDB.OUTs = devFromDB.OUTs + '\\' + String.Join("\\", SoftOptionsList);
                }

                var filteredCableListsOut = cableListViewModel.CableListsItems.Where(x => x.SysnameOut == devFormDrawing.Sysname);

                List<Connector> connIn = BlockCalculations.GetConnectors(devFromDB.INs, new List<string>());
                List<Connector> connOut = BlockCalculations.GetConnectors(devFromDB.OUTs, new List<string>());
                List<Connector> connectorsIn = new List<Connector>();
                List<Connector> connectorsOut = new List<Connector>();

                foreach (Connector conn in connIn)
                {
                    // A connector with quantity 3 and description "LAN" becomes three connectors
                    // "LAN 01", "LAN 02" and "LAN 03", each with quantity "1". Each port can then
                    // be matched against one cable by description.
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                        {
                            Connector conn2 = new Connector()
                            {
                                Quantity = "1",
                                Description = conn.Description + " " + (i + 1).ToString("D2"),
                                ConnectorInfo = conn.ConnectorInfo,
                                Layer = conn.Layer
                            };
                            connectorsIn.Add(conn2);
                        }
                    }
                    else
                    {
                        connectorsIn.Add(conn);
                    }
                }

                foreach (Connector conn in connOut)
                {
                    if (Convert.ToInt32(conn.Quantity) > 1)
                    {
                        for (int i = 0; i < Convert.ToInt32(conn.Quantity); i++)
                        {
                            Connector conn2 = new Connector()
                            {
                                Quantity = "1",
                                Description = conn.Description + " " + (i + 1).ToString("D2"),
                                ConnectorInfo = conn.ConnectorInfo,
                                Layer = conn.Layer
                            };
                            connectorsOut.Add(conn2);
                        }
                    }
                    else
                    {
                        connectorsOut.Add(conn);
                    }
                }

                #region Main algo of deleting SecondOrDefault connections what have already used in CableListItem 
                // Each cable item removes at most the first connector whose description and
                // connector info match its port. Two cables on the same port name therefore remove
                // two numbered copies only if their descriptions differ.
                foreach (CableListItem item in filteredCableListsIn)
                {
                    Connector sec = connectorsIn.Where(x => x.Description == item.PortIn && x.ConnectorInfo == item.ConnectorIn).FirstOrDefault();
                    if (sec != null)
                    {
                        connectorsIn.Remove(sec);
                    }
                }

                foreach (CableListItem item in filteredCableListsOut)
                {
                    Connector sec = connectorsOut.Where(x => x.Description == item.PortOut && x.ConnectorInfo == item.ConnectorOut).FirstOrDefault();
                    if (sec != null)
                    {
                        connectorsOut.Remove(sec);
                    }
                }
                #endregion
                // Because I already delete connectors that have connection, I have to call again function to convert outs and Ins, using by DrawDevice function 

                devFromDB.INs = BlockCalculations.ToConnectorsString(connectorsIn);
                // The strings are rebuilt from the reduced lists, so the drawing routine sees only
                // the free connectors.
                devFromDB.OUTs = BlockCalculations.ToConnectorsString(connectorsOut);
                devFromDB.Sysname = devFormDrawing.Sysname;
                devFromDB.Location = devFormDrawing.Location;
                devFromDB.IP = devFormDrawing.IP;

                devFromDB.HardOptionsList = listIn;
                devFromDB.SoftOptionsList = listOut;
                // The device now holds the free connectors plus sysname, location and IP from the
                // picked block rather than from the database record.
                new DrawDevice(new List<string>(), devFromDB, "1", checkUnique: false);
            }
        }
    }
}
