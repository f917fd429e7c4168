using System;

using Xamarin.Forms;

using NorsaVo.Services;

namespace NorsaVo.Views
{
    /// <summary>
    /// A page that receives the physical keys of a remote control. While it is shown it hands its
    /// key handler to IDispatchHardwareKey, so keys that the activity catches reach it too.
    /// </summary>
    public class PhysKeyContentPage : ContentPage
    {
        public enum KeyCode
        {
            DpadUp, DpadDown, DpadLeft, DpadRight, DpadCenter, Backspace,
            Num0, Num1, Num2, Num3, Num4, Num5, Num6, Num7, Num8, Num9,
            F1, F2, F3, F4,
            MediaPlay, MediaStop, MediaPause, MediaPlayPause, MediaNext, MediaPrevious, MediaFastForward, MediaRewind,
            PageDown, PageUp, ChannelUp, ChannelDown, Menu
        }

        public delegate void HardwareKeyUp(KeyCode keyCode);

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(KeyCode key)
            {
                Key = key;
            }

            public KeyCode Key { get; }
        }

        public event EventHandler<KeyEventArgs> KeyUp;

        public void OnKeyUp(KeyEventArgs e)
        {
            KeyUp?.Invoke(this, e);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            DependencyService.Get<IDispatchHardwareKey>()?.Init(key => OnKeyUp(new KeyEventArgs(key)));
        }

        protected override void OnDisappearing()
        {
            DependencyService.Get<IDispatchHardwareKey>()?.Reset();
            base.OnDisappearing();
        }
    }
}
