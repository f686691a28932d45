using System;

namespace wyDay.TurboActivate
{
    /// <summary>
    /// Bit flags; values are powers of two so they can be combined. 0x08 is not assigned here.
    /// </summary>
    [Flags]
    public enum TA_Flags : uint
    {
        TA_SYSTEM = 0x01,// for installer admins - system wide installs
        TA_USER = 0x02,// for current user
        TA_DISALLOW_VM = 0x04, // disallow activation in virtual machines
        // the following are not used when checking for trials in the normal way:
        TA_UNVERIFIED_TRIAL = 0x10, // allow the user to verify the trial
        TA_VERIFIED_TRIAL = 0x20    // trial has been verified by the user (used when setting product key)
    }
}
