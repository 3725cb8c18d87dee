using System;
using System.Runtime.InteropServices;   // for dll export
using static Sys.ACTS5100;


using System.Security.Permissions;

namespace Sys
{
	class Program
	{
		[DllImport("msvcrt.dll", SetLastError = false, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		public static extern int _getch();
		[DllImport("msvcrt.dll", SetLastError = false, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
		public static extern int _kbhit();
		[DllImport("kernel32.dll")]

		private static extern UInt32 WaitForSingleObject(IntPtr lpHandles, UInt32 dwMilliseconds);


		static void Main(string[] args)
		{
			int k;
			// Starts at -1, the same value ACTS5100_DEV_Create returns on failure.
			IntPtr hDev = new IntPtr(-1);
			ACTS5100_PARA_INT IntPara = new ACTS5100_PARA_INT();
			// Each array must have exactly 32 elements to match the SizeConst of the marshaled
			// struct.
			IntPara.lIntEnable = new Int32[32];
			IntPara.lPort = new Int32[32];
			IntPara.lLine = new Int32[32];
			IntPara.lINTDrection = new Int32[32];
			IntPara.lINTTarCount = new UInt32[32];

			// Read buffer of 2048 states with inner arrays preallocated; each read asks for at most
			// 2048.
			ACTS5100_INT_STATE[] INTSta = new ACTS5100_INT_STATE[2048];
			for (k = 0; k < 2048; k++)
			{
				INTSta[k].INTTime = new Int16[8];
				INTSta[k].INTCount = new UInt32[32];
			}
			// Created before the device so that the single release at the end covers both the
			// success and failure branches.
			IntPtr hINTEvent = ACTS5100_CreateSystemEvent();

			hDev = ACTS5100_DEV_Create(0, false);
			if (hDev == new IntPtr(-1))
			{
				Console.WriteLine("CreateDevice Error...");
				_getch();
			}
			else
			{
				ACTS5100_MAIN_INFO MainInfo = new ACTS5100_MAIN_INFO();
				uint nDevice_Type;

				MainInfo.nDIOPortLines = new UInt32[ACTS5100_DIO_MAX_PORTS];
				MainInfo.nDIOPortDir = new UInt32[ACTS5100_DIO_MAX_PORTS];
				ACTS5100_DEV_GetMainInfo(hDev, ref MainInfo);
				// Worked example: nDeviceType 0x20075100 shifts to 0x2007, which selects "PCI",
				// and the low half 0x5100 prints as "5100", giving "PCI5100".
				nDevice_Type = MainInfo.nDeviceType >> 16;
				switch (nDevice_Type)
				{
					case 0x2007:
						Console.WriteLine("PCI" + Convert.ToString(MainInfo.nDeviceType & 0xFFFF, 16));
						break;
					case 0x2008:
						Console.WriteLine("PXI" + Convert.ToString(MainInfo.nDeviceType & 0xFFFF, 16));
						break;
					case 0x2012:
						Console.WriteLine("PXIE" + Convert.ToString(MainInfo.nDeviceType & 0xFFFF, 16));
						break;
					case 0x2011:
						Console.WriteLine("PCIE" + Convert.ToString(MainInfo.nDeviceType & 0xFFFF, 16));
						break;
					default:
						Console.WriteLine("ACTS5100-" + Convert.ToString(MainInfo.nDeviceType & 0xFFFF, 16));
						break;
				}
				for (k = 0; k < MainInfo.nDIOPortCount; k++)
				{
					switch (MainInfo.nDIOPortDir[k])
					{
						case ACTS5100_DIO_DIR_IN:
							Console.WriteLine("port" + k + " direction=input, lines count=" + MainInfo.nDIOPortLines[k]);
							break;
						case ACTS5100_DIO_DIR_OUT:
							Console.WriteLine("port" + k + " direction=output, lines count=" + MainInfo.nDIOPortLines[k]);
							break;
						case ACTS5100_DIO_DIR_AWK:
							Console.WriteLine("port" + k + " direction=can be config, lines count=" + MainInfo.nDIOPortLines[k]);
							break;
						default:
							Console.WriteLine("port" + k + " direction error");
							break;
					}
				}


				Console.Write("please input test port number:");
				// Throws FormatException on non-numeric input.
				k = Convert.ToInt32(Console.ReadLine());
				// Accepts only ports 0 to nDIOPortCount−1, the range listed above.
				if (k < 0 || k >= MainInfo.nDIOPortCount)
				{
					Console.WriteLine("port number error, press any key to exit");
					_getch();
				}
				else
				{
					for (int i = 0; i < 2; i++)
					{
						IntPara.lIntEnable[i] = 1;
						IntPara.lPort[i] = k;
						IntPara.lLine[i] = i;
						IntPara.lINTDrection[i] = 0;      // ACTS5100_INT_FALLING
						IntPara.lINTTarCount[i] = 10;     // TarCount
					}
					
					if (!ACTS5100_INT_Init(hDev, hINTEvent, ref IntPara))
					{
						Console.WriteLine("ACTS5100_INT_Init error");
						_getch();
					}
					else
					{
						// Passes false to the driver's auto-clear setting for the interrupt
						// counts.
						ACTS5100_INT_AutoClearCount(hDev, false);
						do
						{

							////_kbhit() 检测当前是否有键盘输入，若有键盘输入则返回一个非0的值，否则返回0。该函数一般与getch()配合使用。
							if (_kbhit() != 0)
							{
								break;
							}
							// The 100 ms timeout keeps the keyboard checks running even when no
							// interrupt arrives.
							if(0 == WaitForSingleObject(hINTEvent, 100))
							{
								UInt32 lReaddCount; Int32 lINTReadCount;


								lReaddCount = ACTS5100_INT_GetStateCount(hDev);
								// Reads as many states as the driver reported, at most INTSta's 2048;
								// the rest wait for the next interrupt.
								lINTReadCount = ACTS5100_INT_ReadState(hDev, INTSta, Math.Min(lReaddCount, (UInt32)INTSta.Length));
								// Reuses k as the record index. INTCount[0] and [1] are printed
								// because only channels 0 and 1 were armed.
								for (k = 0; k < lINTReadCount; k++)
								{
									Console.Write("pINTState" + k + ": INTSrc:" + INTSta[k].INTSrc + "INTDIVal:" + Convert.ToString(INTSta[k].INTDIVal, 16) + "(Hex) INTCount[0]:" + INTSta[k].INTCount[0] + " INTCount[1]:" + INTSta[k].INTCount[1]);
								}
							}
						} while (_kbhit() == 0);
					}
				}
				// Runs on every path where the device opened, including an invalid port number or
				// a failed Init, so the interrupts are released before the device.
				if (!ACTS5100_INT_Release(hDev))
				{
					Console.WriteLine("INT_Release Error");
					_getch();
				}
				if (!ACTS5100_DEV_Release(hDev))
				{
					Console.WriteLine("DEV_Release Error");
					_getch();
				}
			}
			// Reached on both the failed-open and success paths, so the event created at the start
			// is always freed.
			ACTS5100_ReleaseSystemEvent(hINTEvent);
		}
	}
}
