/*
 * Runs the built program as a child process under dotnet and drives it through its standard input
 * and output. A background task copies the output into a shared buffer and pulses its monitor, and
 * WaitFor sleeps on that monitor until the expected text appears or the time runs out. Each test
 * builds a Run, waits for the port prompt, sends its answers and then calls Finish, which closes
 * input, waits for exit, deletes the card file and requires exit code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Sys
{
	/// <summary>
	/// Starts the built program as the README's start command does, with the stand-in in stubs/ and
	/// a card file of the test's own, and talks to it through its standard input and output.
	/// </summary>
	public class ProgramTests
	{
		/// <summary>
		/// WaitFor and Finish both use this limit, so Finish can take up to twice this long: once
		/// for the process to exit and once for the reader task.
		/// </summary>
		const int TimeoutMs = 30000;

		// Port 0: lines 0 and 1 fall together 12 times, then line 0 alone 13 more times.
		static readonly string Card = "type 20075100\nport 0 8\nport 1 8\n"
			+ "di 0 " + string.Concat(Enumerable.Repeat("3 0 ", 12)) + string.Concat(Enumerable.Repeat("1 0 ", 13)) + "\n";

		sealed class Run
		{
			readonly Process process;
			readonly StringBuilder output = new StringBuilder();
			readonly Task reader;
			readonly string file;

			public Run(string card)
			{
				string root = AppContext.BaseDirectory;
				// Climbs from the build output directory to the first ancestor that holds
				// stubs/acts5100.c. If no ancestor has it, the path becomes null and Path.Combine
				// throws.
				while (!File.Exists(Path.Combine(root, "stubs", "acts5100.c")))
					root = Path.GetDirectoryName(root.TrimEnd('/'));
				ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "ACTS5100.dll"))
				{
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
				};
				start.Environment["LD_LIBRARY_PATH"] = Path.Combine(root, "stubs");
				// Removes any inherited value, so a null card really starts the program without
				// one, which WithoutACardSaysSo depends on.
				start.Environment.Remove("ACTS5100_CARD");
				if (card != null)
				{
					file = Path.GetTempFileName();
					File.WriteAllText(file, card);
					start.Environment["ACTS5100_CARD"] = file;
				}
				process = Process.Start(start);
				reader = Task.Run(() =>
				{
					char[] buffer = new char[4096];
					int n;
					// Reads in chunks rather than whole lines, so a prompt that has no trailing
					// newline still reaches the buffer.
					while ((n = process.StandardOutput.Read(buffer, 0, buffer.Length)) > 0)
						lock (output)
						{
							output.Append(buffer, 0, n);
							Monitor.PulseAll(output);
						}
				});
			}

			public void Send(string text)
			{
				process.StandardInput.Write(text);
				process.StandardInput.Flush();
			}

			public void WaitFor(string text)
			{
				DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
				// Monitor.Wait releases the lock while it sleeps, which lets the reader append, so
				// the loop checks the text again after every wake-up. Once the deadline has
				// passed, the assert fails and shows all output gathered so far.
				lock (output)
					while (!output.ToString().Contains(text))
					{
						TimeSpan left = deadline - DateTime.UtcNow;
						Assert.True(left > TimeSpan.Zero, "no \"" + text + "\" in:\n" + output);
						Monitor.Wait(output, left);
					}
			}

			/// <summary>Ends standard input, waits for the program to exit and gives its output.</summary>
			public string Finish()
			{
				process.StandardInput.Close();
				// Waiting for the reader as well ensures the last output is in the buffer before
				// it is returned.
				Assert.True(process.WaitForExit(TimeoutMs) && reader.Wait(TimeoutMs), "the program did not exit");
				if (file != null)
					File.Delete(file);
				// The card file is deleted before this check, so a nonzero exit still removes it.
				Assert.Equal(0, process.ExitCode);
				return output.ToString();
			}
		}

		[Fact]
		public void ListsTheModelAndEachPort()
		{
			Run run = new Run("type 20125100\nport 0 8\nport 1 16\nport 2 32\nport 3 4\n");
			run.WaitFor("please input test port number:");
			string output = run.Finish();
			Assert.Contains("PXIE5100\n", output);
			Assert.Contains("port0 direction=input, lines count=8\n", output);
			Assert.Contains("port1 direction=output, lines count=16\n", output);
			Assert.Contains("port2 direction=can be config, lines count=32\n", output);
			Assert.Contains("port3 direction error\n", output);
		}

		[Fact]
		public void WithoutACardSaysSo()
		{
			Assert.Contains("CreateDevice Error...", new Run(null).Finish());
		}

		[Fact]
		public void MonitorPrintsInterruptStatesUntilAKey()
		{
			Run run = new Run(Card);
			run.WaitFor("please input test port number:");
			run.Send("0\n");
			run.WaitFor("INTSrc:1INTDIVal:0(Hex) INTCount[0]:20 INTCount[1]:12");
			// A single key with no newline ends the monitor loop.
			run.Send("x");
			string output = run.Finish();
			Assert.Contains("INTSrc:3INTDIVal:0(Hex) INTCount[0]:10 INTCount[1]:10", output);
			Assert.DoesNotContain("Release Error", output);
		}

		[Fact]
		public void MonitorReadsNoMoreStatesThanItsBufferHolds()
		{
			// 2049 states, all waiting at the first read.
			Run run = new Run("type 20075100\nport 0 8\ndi 0 " + string.Concat(Enumerable.Repeat("3 0 ", 10 * 2049)) + "\n");
			run.WaitFor("please input test port number:");
			run.Send("0\n");
			run.WaitFor("pINTState2047: INTSrc:3INTDIVal:0(Hex) INTCount[0]:20480 INTCount[1]:20480");
			run.Send("x");
			// States are numbered from 0, so state 2047 is the 2048th; with no state 2048 printed,
			// at most 2048 of the 2049 were read.
			Assert.DoesNotContain("pINTState2048", run.Finish());
		}

		[Theory]
		[InlineData("2")]
		[InlineData("-1")]
		public void MonitorRefusesAPortNotOnTheCard(string port)
		{
			Run run = new Run(Card);
			run.WaitFor("please input test port number:");
			run.Send(port + "\n");
			Assert.Contains("port number error, press any key to exit", run.Finish());
		}

		[Fact]
		public void MonitorReportsTheDriverRefusingAnOutputPort()
		{
			Run run = new Run(Card);
			run.WaitFor("please input test port number:");
			run.Send("1\n");
			Assert.Contains("ACTS5100_INT_Init error", run.Finish());
		}
	}
}
