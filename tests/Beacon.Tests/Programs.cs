/*
 * Locates the solution root and the built program DLLs, then runs each program with "dotnet" in a
 * chosen working directory and captures its output. Root is found by walking up from the test
 * binaries to the folder holding beacon.slnx. The DLL paths reuse the test build's configuration
 * name. Start hands back a live process for callers that manage it; Run waits for the program to
 * end and returns everything it printed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Beacon.Tests
{
    // Runs the built programs in their own processes, as a user runs them.
    static class Programs
    {
        public static readonly string Root = FindRoot(AppContext.BaseDirectory);

        // The tests run from bin/<configuration>/net10.0/: the programs are built in the same configuration.
        static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar)));

        public static readonly string Beacon = Dll("src/Beacon", "Beacon");
        public static readonly string RunGNAgent = Dll("src/RunGNAgent", "RunGNAgent");
        public static readonly string ApiStub = Dll("stubs/ApiStub", "ApiStub");

        static string FindRoot(string folder)
        {
            // Recurses one parent up per call until a folder contains beacon.slnx.
            return File.Exists(Path.Combine(folder, "beacon.slnx")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar)));
        }

        static string Dll(string projectFolder, string name)
        {
            return Path.Combine(Root, projectFolder, "bin", Configuration, "net10.0", name + ".dll");
        }

        public static string NewFolder()
        {
            return Directory.CreateTempSubdirectory("beacon-tests-").FullName;
        }

        public static Process Start(string dll, string workingDirectory, params string[] args)
        {
            // ArgumentList passes each argument as-is, so values containing spaces need no
            // quoting.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, RedirectStandardError = true };
            info.ArgumentList.Add(dll);
            args.ToList().ForEach(info.ArgumentList.Add);
            return Process.Start(info);
        }

        // Standard output and error of a whole run.
        public static string Run(string dll, string workingDirectory, params string[] args)
        {
            using (Process process = Start(dll, workingDirectory, args))
            {
                // Stderr is read asynchronously while stdout is read to its end, so neither
                // redirected pipe can fill and block the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(120000), "the program did not end");
                // Stdout comes first, then stderr, so assertions can search both.
                return output + error.Result;
            }
        }
    }
}
