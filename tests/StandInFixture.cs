/*
 * Builds the SqlServer project under the stubs folder with dotnet and starts the built server with
 * the argument 0. It then reads the server's standard output until a line announces the port it
 * listens on, and builds the connection string from that port. Through StandInCollection, xUnit
 * creates one instance for the StandIn collection and disposes it after that collection's tests,
 * which kills the server if it is still running.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Tdo.Tests
{
    /// <summary>Builds and starts the SQL Server stand-in (stubs/SqlServer) on a free port for the tests, and ends it afterwards.</summary>
    public class StandInFixture : IDisposable
    {
        private readonly Process process;

        public string ConnectionString { get; private set; }

        public StandInFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test output directory until it finds a folder containing
            // stubs/SqlServer.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "SqlServer")))
            {
                // TrimEnd removes a trailing separator so that GetDirectoryName returns the parent
                // folder, not the same folder again.
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            string project = Path.Combine(dir, "stubs", "SqlServer");
            string output = Path.Combine(project, "bin", "tests");
            Run(NewDotnet("build \"" + project + "\" -o \"" + output + "\""));
            ProcessStartInfo start = NewDotnet("\"" + Path.Combine(output, "SqlServer.dll") + "\" 0");
            process = Process.Start(start);
            string line;
            // Blocks while reading lines. If the process ends without printing the listening line,
            // ReadLine returns null and the constructor throws.
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                Match port = Regex.Match(line, @"listening on 127\.0\.0\.1:(\d+)");
                if (port.Success)
                {
                    // Host, database and credentials are fixed here; only the port comes from the
                    // server's output.
                    ConnectionString = "Data Source=127.0.0.1," + port.Groups[1].Value + ";Initial Catalog=tdo;User ID=sa;Password=sa;Encrypt=False;Pooling=False";
                    return;
                }
            }
            throw new InvalidOperationException("The SQL Server stand-in did not start.");
        }

        private static ProcessStartInfo NewDotnet(string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("dotnet", arguments);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // The child dotnet inherits the test process's environment, minus these MSBuild
            // variables.
            foreach (string name in new[] { "MSBuildExtensionsPath", "MSBuildSDKsPath", "MSBUILD_EXE_PATH", "MSBuildLoadMicrosoftTargetsReadOnly" })
            {
                start.EnvironmentVariables.Remove(name);
            }
            return start;
        }

        private static void Run(ProcessStartInfo start)
        {
            using (Process build = Process.Start(start))
            {
                // Reading all the output before WaitForExit keeps the build from stalling on a
                // full output pipe.
                string log = build.StandardOutput.ReadToEnd();
                build.WaitForExit();
                if (build.ExitCode != 0)
                {
                    throw new InvalidOperationException("Building the SQL Server stand-in failed:\n" + log);
                }
            }
        }

        public void Dispose()
        {
            // Kill is only attempted while the server process is still running.
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }

    /// <summary>
    /// Binds the name StandIn to StandInFixture, so every class marked [Collection("StandIn")]
    /// receives the same instance.
    /// </summary>
    [CollectionDefinition("StandIn")]
    public class StandInCollection : ICollectionFixture<StandInFixture>
    {
    }
}
