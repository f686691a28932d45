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
        public void Initialize()
        {
        }

        public void Terminate()
        {
        }

        [CommandMethod("DRAWRACK")] public void DrawRack() => RunLicensed(() => Application.ShowModelessWindow(new global::DrawRack.DrawRack_wpf()));

        [CommandMethod("FILLRACK")] public void FillRack() => RunLicensed(() => new global::DrawRack.FRack());

        [CommandMethod("DRAWFREE")] public void DrawFree() => RunLicensed(() => new global::DrawRack.DrawFree());

        /// <summary>
        /// Runs the command's body when a stored key is valid; otherwise says so and does nothing.
        /// A check that cannot run counts as no valid licence.
        /// </summary>
        public static void RunLicensed(Action body)
        {
            bool licensed;
            try
            {
                licensed = LicenseCheck.LoadStoredLicenses()
                    .Any(license => LicenseCheck.CheckLicenseAsync(license.Key).GetAwaiter().GetResult());
            }
            catch (System.Exception)
            {
                licensed = false;
            }
            if (!licensed)
            {
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage("\nNo valid licence was found.\n");
                return;
            }
            body();
        }
    }
}
