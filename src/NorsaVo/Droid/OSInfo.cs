/*
 * Reports the device's Android SDK level as an integer for the shared services layer.
 */
using Android.OS;

[assembly: Xamarin.Forms.Dependency(typeof(NorsaVo.Droid.OSInfo))]
namespace NorsaVo.Droid
{
  public class OSInfo : NorsaVo.Services.IOSInfo
  {
    public int Version => (int)Build.VERSION.SdkInt;
  }
}
