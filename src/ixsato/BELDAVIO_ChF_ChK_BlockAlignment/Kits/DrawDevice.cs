using System;
using System.Collections.Generic;
using BELDAVIO;
using ChangeFilters;
using Device = Scheme_Manager.BELDAVIOLight.Additional.Device;

namespace ixsato.BELDAVIO_ChF_ChK_BlockAlignment.Kits
{
    /// <summary>
    /// Builds a device's block from its record and places it by dragging, quantity times; an
    /// empty signal list keeps every connector. With checkUnique the user confirms a sysname that
    /// the drawing does not hold yet before each placement.
    /// </summary>
    public class DrawDevice
    {
        public DrawDevice(List<string> typeOfSignal, Device dv, string quantity, bool checkUnique)
        {
            if (dv.PowerString == null)
                dv.PowerString = dv.Power + " W";
            for (int i = 0; i < Convert.ToInt32(quantity); i++)
            {
                if (checkUnique && !UniqueSysname(dv))
                    return;
                new BlockCreator().CreateBlock(typeOfSignal, dv, typeOfSignal.Count == 0 ? "Full" : "Filter", dv.Manufacturer);
            }
        }

        private static bool UniqueSysname(Device dv)
        {
            CheckUniqueName_wpf dialog = new CheckUniqueName_wpf(dv.Sysname);
            if (dialog.ShowDialog() != true)
                return false;
            dv.Sysname = dialog.ReturnSysname();
            return true;
        }
    }
}
