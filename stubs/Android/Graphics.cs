// Stand-in for Android.Graphics: colours, rectangles, drawables read from files, and bitmaps
// that keep an image's bytes as they are.
using System;
using System.Globalization;
using System.IO;
using StandIn;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint _argb;
        Color(uint argb) { _argb = argb; }

        public static Color White => new Color(0xFFFFFFFF);
        public static Color Transparent => new Color(0);

        /// <summary>#RRGGBB or #AARRGGBB; anything else is refused, as on the device.</summary>
        public static Color ParseColor(string colorString)
        {
            if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return new Color(colorString.Length == 7 ? value | 0xFF000000 : value);
            throw new ArgumentException("Unknown color");
        }

        public override string ToString() => _argb >> 24 == 0xFF ? "#" + (_argb & 0xFFFFFF).ToString("x6") : "#" + _argb.ToString("x8");
    }

    public class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;
    }

    public class Bitmap : Java.Lang.Object
    {
        internal readonly byte[] Bytes;
        internal Bitmap(byte[] bytes) { Bytes = bytes; }

        /// <summary>
        /// Format and quality are ignored here: the original bytes are written again with no
        /// re-encoding.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            stream.Write(Bytes, 0, Bytes.Length);
            return true;
        }

        public enum CompressFormat { Jpeg = 0, Png = 1 }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeStream(Stream stream)
        {
            var memory = new MemoryStream();
            stream.CopyTo(memory);
            // Nothing is decoded here: any non-empty stream gives a Bitmap, where Android returns
            // null for data it cannot decode.
            return memory.Length == 0 ? null : new Bitmap(memory.ToArray());
        }

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => new Bitmap(File.ReadAllBytes(Phone.ResourceFile(id)));
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public string Path { get; private set; }

        public static Drawable CreateFromPath(string pathName) => File.Exists(pathName) ? new Drawable { Path = pathName } : null;
    }
}
