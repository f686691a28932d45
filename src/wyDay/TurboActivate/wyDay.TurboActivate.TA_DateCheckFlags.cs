/*
 * Bit flag marking a date check as not yet expired.
 */
using System;

namespace wyDay.TurboActivate
{
    [Flags]
    public enum TA_DateCheckFlags : uint
    {
        TA_HAS_NOT_EXPIRED = 0x01,
    }
}
