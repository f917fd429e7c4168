// Stand-in for Android.Views: views with focus and key dispatch on the stand-in host, key events,
// and a dialog's window.
using System;

using Android.Content;
using StandIn;

namespace Android.Views
{
    public enum KeyEventActions { Down = 0, Up = 1 }
    public enum ViewStates { Visible = 0 }

    public enum Keycode
    {
        Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
        DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23,
        Enter = 66, Del = 67, Menu = 82, MediaPlayPause = 85, MediaStop = 86, MediaNext = 87, MediaPrevious = 88,
        MediaRewind = 89, MediaFastForward = 90, PageUp = 92, PageDown = 93, MediaPlay = 126, MediaPause = 127,
        ChannelUp = 166, ChannelDown = 167, ProgRed = 183, ProgGreen = 184, ProgYellow = 185, ProgBlue = 186
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) { Context = context; }

        public interface IOnClickListener { }
        public interface IOnFocusChangeListener { }

        public Context Context { get; }
        public int Id { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public ViewStates Visibility { get; set; }
        public bool IsFocused => Host.Current.Focused == this;
        public event EventHandler Click;

        /// <summary>
        /// Only this view's own id is checked, even in a ViewGroup, whereas Android also searches a
        /// group's children.
        /// </summary>
        public T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public bool PerformClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
            return Click != null;
        }

        /// <summary>
        /// Takes the window's focus from the view that had it, as Android does for a focusable view.
        /// </summary>
        public bool RequestFocus()
        {
            // Only Focusable is checked here. Android also refuses a view that is not visible, or
            // one that is not focusable in touch mode while the device is in touch mode.
            if (!Focusable) return false;
            var old = Host.Current.Focused;
            if (old == this) return true;
            Host.Current.Focused = this;
            old?.OnFocusChanged(false);
            OnFocusChanged(true);
            return true;
        }

        public void ClearFocus()
        {
            if (!IsFocused) return;
            Host.Current.Focused = null;
            OnFocusChanged(false);
        }

        protected virtual void OnFocusChanged(bool gainFocus) { }

        protected override void Dispose(bool disposing)
        {
            if (IsFocused) Host.Current.Focused = null;
        }

        public virtual bool DispatchKeyEvent(KeyEvent e) =>
            e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);

        public virtual bool OnKeyDown(Keycode keyCode, KeyEvent e) => false;
        public virtual bool OnKeyUp(Keycode keyCode, KeyEvent e) => false;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int WrapContent = -2;
        }
    }

    public class Window : Java.Lang.Object
    {
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        public void SetLayout(int width, int height) { Attributes.Width = width; Attributes.Height = height; }
    }

    public class WindowManagerLayoutParams : Java.Lang.Object
    {
        public int Width, Height;
        public int WindowAnimations { get; set; }
    }
}
