// Does the host's part on the Android stand-in and no more: sets up the device, launches
// MainActivity as Android does (OnCreate, OnStart, OnResume) and ends it (OnPause).
// Options: --tv for a leanback device, --api <level> for the API level.
using NorsaVo.Droid;
using StandIn;

var host = Host.Reset();
for (int i = 0; i < args.Length; i++)
{
    if (args[i] == "--tv") host.IsTV = true;
    else if (args[i] == "--api") host.ApiLevel = int.Parse(args[++i]);
}

host.Show($"device: API {host.ApiLevel}, {(host.IsTV ? "TV" : "phone")}");
host.Launch<MainActivity>();
host.Advance(0);
host.Show($"MainActivity: device id {MainActivity.DeviceId}, TV {MainActivity.IsTV}, speech recognisers {host.Recognizers.Count}");
host.Pause();
host.Show($"MainActivity paused: speech recognisers {host.Recognizers.Count}");
