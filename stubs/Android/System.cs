// Stand-in for the system's own parts that the app reads: Android.Manifest, Android.Resource,
// Android.Provider (settings and the gallery) and Android.Locations.
using System.IO;
using Android.Content;
using Android.Graphics;
using StandIn;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    public static class Resource
    {
        public static class Id
        {
            public const int Content = 16908290;
            public const int NavigationBarBackground = 16908336;
        }
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Global
        {
            /// <summary>This device sets none of the vendors' navigation settings.</summary>
            public static int GetInt(ContentResolver cr, string name, int def) => def;
        }
    }

    public static class MediaStore
    {
        public static class Images
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri => Android.Net.Uri.Parse("content://media/external/images/media");

                /// <summary>
                /// Opens the URI's path as a local file and ignores the resolver, where Android
                /// reads the URI through the ContentResolver.
                /// </summary>
                public static Bitmap GetBitmap(ContentResolver cr, Android.Net.Uri url) => BitmapFactory.DecodeStream(File.OpenRead(url.Path));

                public static string InsertImage(ContentResolver cr, string imagePath, string name, string description) => Phone.Gallery.Add(imagePath, name).ToString();

                public static class InterfaceConsts
                {
                    public const string Id = "_id";
                    public const string Data = "_data";
                }
            }
        }
    }
}

namespace Android.Locations
{
    public class Location : Java.Lang.Object
    {
        public double Latitude { get; internal set; }
        public double Longitude { get; internal set; }
    }

    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        public const string NetworkProvider = "network";

        /// <summary>
        /// The network provider always reports enabled here, where Android follows the device's
        /// location settings.
        /// </summary>
        public bool IsProviderEnabled(string provider) => provider == GpsProvider ? Phone.GpsEnabled : true;

        public Location GetLastKnownLocation(string provider) => Phone.Fixes.TryGetValue(provider, out var fix) ? fix : null;
    }
}
