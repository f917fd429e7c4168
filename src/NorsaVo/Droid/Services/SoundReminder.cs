using Android.App;
using Android.Media;
using Android.OS;

namespace NorsaVo.Droid.Services
{
    /// <summary>
    /// Plays the reminder sound once, then sends a message to the handler it was given.
    /// </summary>
    public class SoundReminder
    {
        readonly Handler handler;

        public SoundReminder(Handler handler)
        {
            this.handler = handler;
        }

        public void Play()
        {
            MediaPlayer player = MediaPlayer.Create(Application.Context, Resource.Raw.sound_reminders);
            player.Completion += (sender, e) =>
            {
                player.Release();
                handler.SendMessage(handler.ObtainMessage());
            };
            player.Start();
        }
    }
}
