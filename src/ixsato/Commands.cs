using System;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.Runtime;
using BELDAVIO;

namespace ixsato
{
    /// <summary>
    /// The start: the host loads the assembly, calls Initialize and runs a command method when the
    /// user types its name. Every command runs only after a stored licence key has passed the
    /// licence server's check.
    /// </summary>
    public class Commands : IExtensionApplication
    {
        public void Initialize() { }

        public void Terminate() { }

        [CommandMethod("INSERTIMAGE")] public void InsertImage() => RunLicensed(() => Application.ShowModelessWindow(new cysaria.GUI.MainForm()));
        [CommandMethod("STRUCTURAL")] public void Structural() => RunLicensed(() => Application.ShowModelessWindow(new cysaria.GUI.MainManager()));
        [CommandMethod("GETRACKINFO")] public void GetRackInfo() => RunLicensed(() => Application.ShowModelessWindow(new GetRackInfoFinal.GetRackInfo_wpf()));
        [CommandMethod("FLOORPLANS")] public void Floorplans() => RunLicensed(() => Application.ShowModelessWindow(new raldadex.GUI.MainWindow()));
        [CommandMethod("EQUIPMENTASSIGNMENT")] public void EquipmentAssignment() => RunLicensed(() => Application.ShowModelessWindow(new equipment_assignment.EquipmentAssignment()));
        [CommandMethod("ABOC")] public void Aboc() => RunLicensed(() => Application.ShowModelessWindow(new MarkCables.ABOC()));
        [CommandMethod("ARR")] public void Arr() => RunLicensed(() => new ZenraRia.ARR());
        [CommandMethod("FEATH")] public void Feath() => RunLicensed(() => new ZenraRia.FEATH());
        [CommandMethod("MARKCABLES")] public void MarkCablesCommand() => RunLicensed(() => { var dialog = new ZenraRia.GUI.MarkCables(); if (Application.ShowModalWindow(dialog) == true) for (int i = 0; i < int.Parse(dialog.ReturnQuantity()); i++) ZenraRia.Additional.MarkLines.MarkCables(dialog.ReturnPrefix() + (int.Parse(dialog.ReturnStartNumber()) + i * int.Parse(dialog.ReturnStep())) + dialog.ReturnSuffix(), ""); });
        [CommandMethod("BL")] public void Bl() => RunLicensed(() => new ZenraRia.BL());
        [CommandMethod("DRAWRACK")] public void DrawRack() => RunLicensed(() => Application.ShowModelessWindow(new global::DrawRack.DrawRack_wpf()));
        [CommandMethod("FILLRACK")] public void FillRack() => RunLicensed(() => new global::DrawRack.FRack());
        [CommandMethod("DRAWFREE")] public void DrawFree() => RunLicensed(() => new global::DrawRack.DrawFree());
        [CommandMethod("CREATEPATCH")] public void CreatePatch() => RunLicensed(() => Application.ShowModelessWindow(new CreatePanel.Create_Panel()));
        [CommandMethod("CREATETERM")] public void CreateTerm() => RunLicensed(() => Application.ShowModelessWindow(new CreatePanel.Create_Panel { Tabs = { SelectedIndex = 1 } }));
        [CommandMethod("CHANGEFILTERS")] public void ChangeFilters() => RunLicensed(() => new global::ChangeFilters.ChangeDeviceFilters());
        [CommandMethod("SCHEMEMANAGER")] public void SchemeManager() => RunLicensed(() => Application.ShowModelessWindow(new Scheme_Manager.SchemeManager()));
        [CommandMethod("BELDAVIO")] public void Beldavio() => RunLicensed(() => Application.ShowModelessWindow(new BELDAVIO_wpf(null)));

        /// <summary>
        /// Runs the command's body when a stored key is valid; otherwise says so and does nothing.
        /// A check that cannot run counts as no valid licence.
        /// </summary>
        static void RunLicensed(Action body)
        {
            bool licensed = false;
            try
            {
                licensed = LicenseCheck.LoadStoredLicenses()
                    .Any(license => LicenseCheck.CheckLicenseAsync(license.Key).GetAwaiter().GetResult());
            }
            catch (System.Exception) { }
            if (licensed)
                body();
            else
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nNo valid licence was found.\n");
        }
    }
}
