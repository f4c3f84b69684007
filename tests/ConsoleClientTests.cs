/*
 * Starts ConsoleClient.exe under mono as a child process and reads its output on a separate task.
 * This way a client that prints too little fails after 60 seconds instead of hanging the test.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace Tests
{
	public class ConsoleClientTests
	{
		[Fact]
		public void PrintsRequestSentStillWorkingThenTwentyNamesAndEndsAtEnter()
		{
			ProcessStartInfo psi = new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ConsoleClient.exe"));
			psi.UseShellExecute = false;
			psi.RedirectStandardInput = true;
			psi.RedirectStandardOutput = true;
			using (Process p = Process.Start(psi))
			{
				try
				{
					// Twenty-two lines: the two status lines, then twenty names.
					Task<string[]> read = Task.Run(() => { string[] l = new string[22]; for (int i = 0; i < 22; i++) l[i] = p.StandardOutput.ReadLine(); return l; });
					Assert.True(read.Wait(60000), "the client printed too little");
					string[] lines = read.Result;
					Assert.Equal("Request Sent", lines[0]);
					Assert.Equal("Still working on request", lines[1]);
					for (int i = 2; i < 22; i++)
						Assert.InRange(int.Parse(lines[i]), 0, 2999);
					// An empty line stands for Enter.
					p.StandardInput.WriteLine();
					Assert.True(p.WaitForExit(10000), "Enter did not end the client");
				}
				finally
				{
					// Kills the client if an assertion failed before it exited, so no process is
					// left running.
					if (!p.HasExited)
						p.Kill();
				}
			}
		}
	}
}
