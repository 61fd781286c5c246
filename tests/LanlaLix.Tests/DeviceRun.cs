/*
 * Runs the built Device.dll as a separate process for each test, feeds it commands on standard
 * input and returns what it printed; it also builds camera frames for the scanner. A run ends when
 * the commands run out, because closing input stops the device. A run that hangs or exits with a
 * non-zero code fails the test.
 */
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
            // A fresh GUID name gives every run and every frame a folder of its own.
            var dir = Path.Combine(Path.GetTempPath(), "lanlalix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string Run(string dataDir, params string[] commands) => RunInCulture(null, dataDir, commands);

        public static string RunInCulture(string culture, string dataDir, params string[] commands)
        {
            var start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            // LC_ALL sets the culture that the .NET process reads when it starts, so a test can
            // run the device under a comma-decimal locale.
            if (culture != null) start.Environment["LC_ALL"] = culture;
            foreach (var arg in new[] { "exec", Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data", dataDir }) start.ArgumentList.Add(arg);
            using var process = Process.Start(start);
            // Standard error is drained in the background before any writing, so the device cannot
            // block on a full error pipe while its output is read to the end.
            var error = process.StandardError.ReadToEndAsync();
            foreach (var command in commands) process.StandardInput.WriteLine(command);
            // Closing input ends the command list; without this, ReadToEnd would wait forever.
            process.StandardInput.Close();
            var output = process.StandardOutput.ReadToEnd();
            // The wait is two minutes. If it fails, the message carries both the output and the
            // error text.
            Assert.True(process.WaitForExit(120000), "the device did not stop");
            Assert.True(process.ExitCode == 0, output + error.Result);
            return output;
        }

        /// <summary>A camera frame showing a QR code of the text: a binary greyscale PGM.</summary>
        public static string QrFrame(string text)
        {
            var writer = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 2 } };
            var pixels = writer.Write(text);
            var path = Path.Combine(NewDataFolder(), "frame.pgm");
            using var file = File.Create(path);
            file.Write(System.Text.Encoding.ASCII.GetBytes($"P5\n{pixels.Width} {pixels.Height}\n255\n"));
            // The pixel data holds four bytes per pixel and the code is black or white, so the
            // first byte of each pixel serves as its grey value.
            for (var i = 0; i < pixels.Width * pixels.Height; i++) file.WriteByte(pixels.Pixels[i * 4]);
            return path;
        }
    }
}
