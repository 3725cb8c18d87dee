/*
 * Declares P/Invoke bindings to the native ACTS5100 driver library, plus the structs and constants
 * that cross that boundary. A caller opens a device to get an IntPtr handle, passes that handle to
 * every other call, and ends with the release calls. The interrupt path is: create a system event,
 * arm channels with an ACTS5100_PARA_INT, wait on the event, then drain ACTS5100_INT_STATE
 * records. Struct array fields are marshaled inline by value, so callers must allocate each array
 * at its SizeConst length before passing the struct.
 */
using System;
using System.Runtime.InteropServices;


namespace Sys
{
	public class ACTS5100
	{
		/// <summary>
		/// No StructLayout attribute, so the C# default sequential layout applies: 42 UInt32 fields
		/// in all (six scalars, two 16-element arrays, then four scalars), or 168 bytes. Field
		/// order must match the native struct exactly.
		/// </summary>
		public struct ACTS5100_MAIN_INFO
		{
			/// <summary>
			/// Main splits this value in two: the upper 16 bits pick a bus-family label and the
			/// lower 16 bits are printed in hex.
			/// </summary>
			public UInt32 nDeviceType;
			public UInt32 nFilterBaseRat;
			public UInt32 nDIOPortCount;
			public UInt32 bSupportInt;
			public UInt32 nReserved0;
			public UInt32 nReserved1;
			/// <summary>
			/// Indexed by port number; only the first nDIOPortCount entries are read in Main.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = ACTS5100_DIO_MAX_PORTS)]
			public UInt32[] nDIOPortLines;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = ACTS5100_DIO_MAX_PORTS)]
			public UInt32[] nDIOPortDir;
			public UInt32 nReserved2;
			public UInt32 nReserved3;
			public UInt32 nReserved4;
			public UInt32 nReserved5;
		};

		/// <summary>
		/// Each index i from 0 to 31 describes one interrupt channel across all five arrays: enable
		/// flag, port, line, edge direction and target count. Entries left at zero have lIntEnable
		/// 0. Total size is 5 × 32 × 4 = 640 bytes.
		/// </summary>
		public struct ACTS5100_PARA_INT
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Int32[] lIntEnable;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Int32[] lPort;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Int32[] lLine;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public Int32[] lINTDrection;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public UInt32[] lINTTarCount;
		}

		/// <summary>
		/// Pack = 1 leaves no padding between fields, so each element is 16 + 4 + 4 + 128 = 152
		/// bytes. The element size must match what the driver writes, because
		/// ACTS5100_INT_ReadState fills an array of these.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct ACTS5100_INT_STATE
		{
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
			public Int16[] INTTime;
			public UInt32 INTSrc;
			public UInt32 INTDIVal;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
			public UInt32[] INTCount;
		}

		/// <summary>
		/// Also used as the SizeConst of the per-port arrays in ACTS5100_MAIN_INFO, so changing it
		/// changes the marshaled struct size.
		/// </summary>
		public const int ACTS5100_DIO_MAX_PORTS = 16;
		public const int ACTS5100_DIO_MAX_LINES = 16;
		/// <summary>
		/// Values compared against ACTS5100_MAIN_INFO.nDIOPortDir entries.
		/// </summary>
		public const int ACTS5100_DIO_DIR_IN = 0;
		public const int ACTS5100_DIO_DIR_OUT = 1;
		public const int ACTS5100_DIO_DIR_AWK = 2;

		/// <summary>
		/// Named power-up state values for DIO lines.
		/// </summary>
		public const int ACTS5100_DIO_POWERUPSTATE_DI = 0;
		public const int ACTS5100_DIO_POWERUPSTATE_LOW = 1;
		public const int ACTS5100_DIO_POWERUPSTATE_HIGH = 2;


		// ACTS5100_DEV


		[DllImport("ACTS5100_32.DLL")]
		public static extern IntPtr ACTS5100_DEV_Create(UInt32 nIndex, [MarshalAs(UnmanagedType.Bool)] bool nIndexType);
		/// <summary>
		/// Every call below takes the handle returned by ACTS5100_DEV_Create as its first argument.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern Int32 ACTS5100_DEV_GetCount(IntPtr hDevice);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetCurrentIdx(IntPtr hDevice, ref UInt32 pDeviceLgcID, ref UInt32 pDevicePhysID);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetMainInfo(IntPtr hDevice, ref ACTS5100_MAIN_INFO pMainInfo);//非托管函数中的struct需要以ref.out来传递
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_ListDlg(IntPtr hDevice);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_Release(IntPtr hDevice);

		/// <summary>
		/// Blittable byte arrays are pinned during the call rather than copied, so values the
		/// native side writes into them are visible to the caller afterwards.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_SetPowerOnState(IntPtr hDevice, UInt32 nPort, byte[] nState);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_GetPowerOnState(IntPtr hDevice, UInt32 nPort, byte[] nState);

		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DI_SetDIDigitalFilter(IntPtr hDevice, UInt32 nPort, double dFilterTime);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DI_GetDIDigitalFilter(IntPtr hDevice, UInt32 nPort, ref double dFilterTime);


		/// <summary>
		/// The U32, Lines and Line variants take the same port in three forms: one packed 32-bit
		/// value, per-line byte arrays, or a single line index.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_WriteDirOneU32(IntPtr hDevice, UInt32 nPort, UInt32 nLineEn, UInt32 nDir);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_WriteDirOneLines(IntPtr hDevice, UInt32 nPort, byte[] bLineEn, byte[] bLineDirArray);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_WriteDirOneLine(IntPtr hDevice, UInt32 nPort, UInt32 nLine, byte bLineDir);

		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDirOneU32(IntPtr hDevice, UInt32 nPort, ref UInt32 nLineDir);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDirOneLines(IntPtr hDevice, UInt32 nPort, byte[] nLineDir);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDirOneLine(IntPtr hDevice, UInt32 nPort, UInt32 nLine, ref byte nLineDir);
		
		/// <summary>
		/// Results come back through ref parameters or caller-allocated arrays; the bool return is
		/// marshaled as a 4-byte Win32 BOOL.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDigitalOneU32(IntPtr hDevice, UInt32 nPort, ref UInt32 nData);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDigitalOneLines(IntPtr hDevice, UInt32 nPort, byte[] bLineDataArray);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DIO_ReadDigitalOneLine(IntPtr hDevice, UInt32 nPort, UInt32 nLine, ref byte bLineData);
		
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DO_WriteDigitalOneU32(IntPtr hDevice, UInt32 nPort, UInt32 nLineEn, UInt32 nData);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DO_WriteDigitalOneLines(IntPtr hDevice, UInt32 nPort, byte[] bLineEn, byte[] bLineDataArray);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DO_WriteDigitalOneLine(IntPtr hDevice, UInt32 nPort, UInt32 nLine, byte bLineData);
		
		//ACTS5100_INT
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_Init(IntPtr hDevice, IntPtr hEventInt, ref ACTS5100_PARA_INT pINTPara);
		/// <summary>
		/// Takes a channel index in the same 0 to 31 range as the ACTS5100_PARA_INT slots.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_GetCount(IntPtr hDevice, UInt32 lChannel);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_ClearCount(IntPtr hDevice, UInt32 lChannel);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_AutoClearCount(IntPtr hDevice, [MarshalAs(UnmanagedType.Bool)] bool bAutoClr);
		/// <summary>
		/// The caller supplies the Int32 array; it is pinned, so native writes land directly in it.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_GetSrc(IntPtr hDevice, Int32[] lChannelInt);
		/// <summary>
		/// Main uses this result as the upper bound for the next ACTS5100_INT_ReadState call.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_INT_GetStateCount(IntPtr hDevice);
		/// <summary>
		/// [In, Out] is required because the element type holds arrays and so is not blittable;
		/// without Out, the records the driver fills would not be copied back. The return value is
		/// the number of records read.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern Int32 ACTS5100_INT_ReadState(IntPtr hDevice, [In, Out] ACTS5100_INT_STATE[] pINTState, UInt32 lReadCount);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_INT_Release(IntPtr hDevice);

		//ACTS5100_UNIT

		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_SetPhysIdx(IntPtr hDevice, UInt32 nPhysIdx);
		/// <summary>
		/// Each version value comes back through its own ref parameter.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetVersion(IntPtr hDevice, ref UInt32 pDllVer, ref UInt32 pDriverVer, ref UInt32 pFirmwareVer);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetSerialNum(IntPtr hDevice, ref UInt32 pSerialNum);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetUserPID(IntPtr hDevice, ref UInt32 pUserPID);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_SetUserPID(IntPtr hDevice, UInt32 nUserPID);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_GetBusInfo(IntPtr hDevice, ref UInt32 pBusNumber, ref UInt32 pFunctionNumber, ref UInt32 pDeviceNumber);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_Dev_SetPassword(IntPtr hDevice, UInt32 nPassword);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_DEV_SetSerialNum(IntPtr hDevice, UInt32 nSerialNum);
		/// <summary>
		/// The Int64 array is pinned and filled in place with base addresses; those addresses feed
		/// the pbLinearAddr arguments of the register calls.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_GetDeviceBar(IntPtr hDevice, Int64[] pbPCIBar);
		/// <summary>
		/// Register access takes a linear base address plus a byte offset.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_WriteRegisterByte(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes, byte Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_WriteRegisterWord(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes, UInt16 Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_WriteRegisterULong(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes, UInt32 Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern byte ACTS5100_ReadRegisterByte(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt16 ACTS5100_ReadRegisterWord(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_ReadRegisterULong(IntPtr hDevice, Int64 pbLinearAddr, UInt32 OffsetBytes);
		/// <summary>
		/// Port I/O takes an absolute port address with no offset.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_WritePortByte(IntPtr hDevice, Int64 pbPort, byte Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_WritePortWord(IntPtr hDevice, Int64 pbPort, UInt16 Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_WritePortULong(IntPtr hDevice, Int64 pbPort, UInt32 Value);
		[DllImport("ACTS5100_32.DLL")]
		public static extern byte ACTS5100_ReadPortByte(IntPtr hDevice, Int64 pbPort);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt16 ACTS5100_ReadPortWord(IntPtr hDevice, Int64 pbPort);
		[DllImport("ACTS5100_32.DLL")]
		public static extern UInt32 ACTS5100_ReadPortULong(IntPtr hDevice, Int64 pbPort);

		/// <summary>
		/// Returns an event handle that is passed to ACTS5100_INT_Init and waited on with
		/// WaitForSingleObject; it must be freed with ACTS5100_ReleaseSystemEvent.
		/// </summary>
		[DllImport("ACTS5100_32.DLL")]
		public static extern IntPtr ACTS5100_CreateSystemEvent();
		[DllImport("ACTS5100_32.DLL")]
		public static extern bool ACTS5100_ReleaseSystemEvent(IntPtr hEvent);

	}
}
