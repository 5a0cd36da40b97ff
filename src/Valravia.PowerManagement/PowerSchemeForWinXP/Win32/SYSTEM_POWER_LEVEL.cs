/*
 * Holds one system power level setting laid out for native marshalling.
 */
using System.Runtime.InteropServices;

namespace Valravia.PowerManagement.PowerSchemeForWinXP.Win32
{
    public struct SYSTEM_POWER_LEVEL{
        /// <summary>
        /// U1 makes the bool one byte, so with the three Spare bytes BatteryLevel starts at byte
        /// offset 4.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool Enable;

        [MarshalAs(UnmanagedType.ByValArray,SizeConst=3)]
	public byte[] Spare;
	public uint BatteryLevel;
        public POWER_ACTION_POLICY PowerPolicy;
        public SYSTEM_POWER_STATE MinSystemState;
    }
}
