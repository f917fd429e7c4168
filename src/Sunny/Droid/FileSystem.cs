/*
 * Returns the path of this app's own external-storage files directory, taken from the current main
 * activity with no subtype.
 */
using Android.OS;
using System.IO;
using NorsaVo.Services;
using AndroidX.Core.Content;
using Uri = Android.Net.Uri;
using NorsaVo.Droid;
using Android.Content;
using Java.IO;
using Android.Content.PM;
using Android.App;

namespace Sunny.Droid
{
    public class FileSystem : IFileSystem
    {
        public string GetExternalStorage()
        {
            return MainActivity.Current.GetExternalFilesDir(null).Path;
        }
    }
}
