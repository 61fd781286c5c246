using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The device's tests share the server address of the bundle's configuration.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LanlaLix.Tests
{
    /// <summary>Starts the device on a data folder and types commands into it, as a user does.</summary>
    public static class DeviceRun
    {
        public static string NewDataFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "lanlalix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string dataDir, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var arg in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data", dataDir }) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            var error = process.StandardError.ReadToEndAsync();
            foreach (var command in commands) process.StandardInput.WriteLine(command);
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            Assert.True(process.WaitForExit(120000), "the device did not stop");
            Assert.True(process.ExitCode == 0, output + error.Result);
            return output;
        }
    }
}
