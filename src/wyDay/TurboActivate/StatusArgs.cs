/*
 * Event data carrying a TA_TrialStatus value to status event handlers.
 */
using System;

namespace wyDay.TurboActivate
{
    public class StatusArgs : EventArgs
    {
        public TA_TrialStatus Status { get; set; }
    }
}
