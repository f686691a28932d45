using System.Collections.Generic;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Bricscad.EditorInput;
using Teigha.DatabaseServices;
using Scheme_Manager.BELDAVIOLight.Additional;

namespace ChangeFilters
{
    /// <summary>
    /// Rebuilds the picked device blocks with only the connectors whose layer is one of the chosen
    /// signal types (no type keeps every connector). Each device is read again from the library by
    /// its MODEL attribute ("Manufacturer Model", the first word naming the library file); Sysname,
    /// location, IP, user, power and options come from the picked block, which stays. The new block
    /// is placed by drag. Devices that the library does not hold are listed in NotExistedDevices.
    /// </summary>
    class ChangeDeviceFilters
    {
        public ChangeDeviceFilters() : this(AskSignalTypes()) { }

        /// <summary>
        /// typeOfSignal holds layer names as the BELDAVIO window's GetSelectedTypes gives them.
        /// </summary>
        public ChangeDeviceFilters(List<string> typeOfSignal)
        {
            List<string> notExisted = Rebuild(typeOfSignal);
            if (notExisted.Count > 0) new NotExistedDevices(notExisted).ShowDialog();
        }

        /// <summary>
        /// Comma-separated layer names; Enter keeps every connector, Esc gives null.
        /// </summary>
        public static List<string> AskSignalTypes()
        {
            PromptResult pr = Application.DocumentManager.MdiActiveDocument.Editor.GetString(new PromptStringOptions(
                "\nSignal types to keep (VideoD,AudioD,VideoA,AudioA,LAN,CTRL,Sync,Fibre,PWR,Data,PoE,RF,Hybrid,Intercom) or Enter for all: "));
            if (pr.Status == PromptStatus.None) return new List<string>();
            if (pr.Status != PromptStatus.OK) return null;
            return pr.StringResult.Split(',').Select(x => x.Trim()).Where(x => x != "").ToList();
        }

        /// <summary>
        /// Returns the MODEL texts of the picked devices that the library does not hold.
        /// </summary>
        public static List<string> Rebuild(List<string> typeOfSignal)
        {
            List<string> notExisted = new List<string>();
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc == null || typeOfSignal == null) return notExisted;
            SelectionFilter sf = new SelectionFilter(new TypedValue[] { new TypedValue((int)DxfCode.Start, "INSERT") });
            PromptSelectionResult psr = doc.Editor.GetSelection(sf);
            if (psr.Status != PromptStatus.OK) return notExisted;

            List<Device> devices = new List<Device>();
            using (Transaction tr = doc.Database.TransactionManager.StartTransaction())
            {
                foreach (ObjectId id in psr.Value.GetObjectIds())
                {
                    Dictionary<string, string> att = new Dictionary<string, string>();
                    BlockReference br = (BlockReference)tr.GetObject(id, OpenMode.ForRead);
                    foreach (ObjectId attId in br.AttributeCollection)
                    {
                        AttributeReference attRef = (AttributeReference)tr.GetObject(attId, OpenMode.ForRead);
                        att[attRef.Tag] = attRef.TextString;
                    }
                    // Only device blocks carry SYSNAME and a MODEL of manufacturer and model.
                    if (!att.ContainsKey("SYSNAME") || !att.TryGetValue("MODEL", out string model) || !model.Contains(' ')) continue;
                    string manufacturer = model.Substring(0, model.IndexOf(' '));
                    Device dv = null;
                    if (File.Exists(@"C:\Users\Public\SharedLibrary\" + manufacturer + ".xml"))
                    {
                        // No row for the model makes GetDeviceInfo throw.
                        try { dv = SQLite.GetDeviceInfo(manufacturer, "Full_Table", manufacturer, model.Substring(model.IndexOf(' ') + 1)); }
                        catch (System.Exception) { }
                    }
                    if (dv == null)
                    {
                        if (!notExisted.Contains(model)) notExisted.Add(model);
                        continue;
                    }
                    dv.Sysname = att["SYSNAME"];
                    att.TryGetValue("LOCATION", out string location);
                    dv.Location = location;
                    att.TryGetValue("IP", out string ip);
                    dv.IP = ip;
                    if (att.TryGetValue("USER", out string user)) dv.User = user;
                    att.TryGetValue("POWER", out string power);
                    dv.PowerString = power;
                    dv.HardOptionsList = att.Where(a => a.Key.StartsWith("HARD OPTION ")).Select(a => a.Value).ToList();
                    dv.SoftOptionsList = att.Where(a => a.Key.StartsWith("OPTION ")).Select(a => a.Value).ToList();
                    devices.Add(dv);
                }
                tr.Commit();
            }
            foreach (Device dv in devices)
                new BlockCreator().CreateBlock(typeOfSignal, dv, typeOfSignal.Count == 0 ? "Full" : "Chosen", dv.Manufacturer);
            return notExisted;
        }
    }
}
