// Stand-in for ZXing.Mobile's scanner: the camera opens and each frame held before it (a PGM
// image, `scan FILE.pgm`) is decoded with ZXing.Net, the result handed to the callback.
using System;
using System.IO;
using System.Text;
using StandIn;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        Action<Result> _handler;
        bool _paused;

        public string CancelButtonText { get; set; }
        public string FlashButtonText { get; set; }

        public static void Initialize(Android.App.Application app) { }

        public void ScanContinuously(Action<Result> scanHandler)
        {
            _handler = scanHandler;
            Phone.Scanner = this;
            Phone.Print("scanner", $"camera open [{CancelButtonText}] [{FlashButtonText}]");
        }

        public void PauseAnalysis() { _paused = true; }

        public void Cancel()
        {
            Phone.Scanner = null;
            Phone.Print("scanner", "camera closed");
        }

        /// <summary>A binary greyscale PGM (P5, 8 bits) as the camera's frame.</summary>
        public void Frame(string pgmPath)
        {
            var data = File.ReadAllBytes(pgmPath);
            var header = Encoding.ASCII.GetString(data, 0, Math.Min(64, data.Length)).Split(new[] { ' ', '\n', '\r', '\t' }, 5, StringSplitOptions.RemoveEmptyEntries);
            if (header[0] != "P5") throw new InvalidDataException("not a binary PGM: " + pgmPath);
            int width = int.Parse(header[1]), height = int.Parse(header[2]);
            var pixels = new byte[width * height];
            Array.Copy(data, data.Length - pixels.Length, pixels, 0, pixels.Length);
            var result = new BarcodeReaderGeneric().Decode(new RGBLuminanceSource(pixels, width, height, RGBLuminanceSource.BitmapFormat.Gray8));
            if (result == null) Phone.Print("scanner", "no code in the frame");
            else if (!_paused) _handler(result);
        }
    }
}
