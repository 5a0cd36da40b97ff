/*
 * Describes a power action together with its flag bits and an event code.
 */
using System;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public struct POWER_ACTION_POLICY{
        public POWER_ACTION Action;
        public uint Flags;
        public uint EventCode;

    }
}
