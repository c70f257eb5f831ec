/*
 * Each test runs the entry point of sqlProvider's assembly in-process with a fresh temp folder as
 * the first argument, then reads back SQLProductVersionResult.tmp, getting null when nothing was
 * written. Server cases start a python3 script on a free loopback port, wait for its first output
 * line, point the program at that port and then kill the script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace SQLValidate.Tests
{
    public class ProgramTests
    {
        static string RunMain(params string[] args)
        {
            string folder = Directory.CreateTempSubdirectory().FullName + "/";
            // The caller's first argument is only a slot that gets overwritten, and the trailing
            // slash matters because the result path is built by plain concatenation.
            args[0] = folder;
            typeof(sqlProvider).Assembly.EntryPoint.Invoke(null, new object[] { args });
            string result = folder + "SQLProductVersionResult.tmp";
            return File.Exists(result) ? File.ReadAllText(result) : null;
        }

        static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            // The port is freed before anything uses it, so another process could take it in the
            // meantime.
            listener.Stop();
            return port;
        }

        static string RunAgainstServer(string version)
        {
            int port = FreePort();
            ProcessStartInfo start = new ProcessStartInfo("python3", $"sqlserver.py {port} {version}") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
            using (Process server = Process.Start(start))
            {
                try
                {
                    // Reading one line blocks until the script has written something, so the
                    // program does not start before that.
                    server.StandardOutput.ReadLine();
                    return RunMain("", $"127.0.0.1,{port}", "sa", "secret");
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void WritesVersionOfServer()
        {
            Assert.Equal("10.50.1600.1|1", RunAgainstServer("10.50.1600.1"));
        }

        [Theory]
        [InlineData("16.0.1000.6", "16.0.1000.6|1")]
        [InlineData("10.0.1600.22", "10.0.1600.22|0")]
        [InlineData("9.00.5000.00", "9.00.5000.00|0")]
        public void AppliesVersionRule(string version, string expected)
        {
            Assert.Equal(expected, RunAgainstServer(version));
        }

        [Fact]
        public void WritesNothingWithFewerThanFourArguments()
        {
            Assert.Null(RunMain("", "127.0.0.1", "sa"));
        }

        [Fact]
        public void WritesNothingWhenNoServerListens()
        {
            // No listener is started on this port, so the run is expected to write no result file.
            Assert.Null(RunMain("", $"127.0.0.1,{FreePort()}", "sa", "secret"));
        }
    }
}
