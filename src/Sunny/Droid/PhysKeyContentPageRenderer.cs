/*
 * Renders PhysKeyContentPage on Android so that hardware key presses from a keyboard, remote or
 * D-pad reach the shared page as platform-neutral KeyCode values. The renderer makes itself
 * focusable and asks for focus when the page is attached while visible, and again each time the
 * page appears, since key events go to the focused view. Key-ups are translated and handed to the
 * page's OnKeyUp. Keys with no translation fall through to the base renderer.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Java.Lang;
using NorsaVo.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static NorsaVo.Views.PhysKeyContentPage;

[assembly: ExportRenderer(typeof(PhysKeyContentPage), typeof(Sunny.Droid.PhysKeyContentPageRenderer))]
namespace Sunny.Droid
{
    public class PhysKeyContentPageRenderer : PageRenderer
    {
        public PhysKeyContentPageRenderer(Context context) : base(context)
        {
            // Both flags let the view hold focus in touch mode as well as during key navigation.
            // Without focus, OnKeyUp would not be called.
            Focusable = true;
            FocusableInTouchMode = true;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
        {
            base.OnElementChanged(e);

            if (Visibility == ViewStates.Visible)
            {
                RequestFocus();
            }
            if (e.NewElement != null)
            {
                // Element is used here because base.OnElementChanged has already set it to the new
                // page.
                Element.Appearing += OnAppearing;
            }
            if (e.OldElement != null)
            {
                e.OldElement.Appearing -= OnAppearing;
            }
        }

        void OnAppearing(object sender, System.EventArgs args)
        {
            RequestFocus();
        }

        /// <summary>
        /// Unsubscribes from the current page before base disposal, in case the renderer is torn
        /// down without another element change.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Element != null)
            {
                Element.Appearing -= OnAppearing;
            }
            base.Dispose(disposing);
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            var isHandled = false;
            // -1 marks that no case below matched.
            KeyCode key = (KeyCode)(-1);

            switch (keyCode)
            {
                case Keycode.DpadUp: key = KeyCode.DpadUp; break;
                case Keycode.DpadDown: key = KeyCode.DpadDown; break;
                case Keycode.DpadLeft: key = KeyCode.DpadLeft; break;
                case Keycode.DpadRight: key = KeyCode.DpadRight; break;
                // Enter and D-pad center both map to DpadCenter, so a keyboard Enter acts as
                // select. Del becomes Backspace, and the red, green, yellow and blue program keys
                // become F1 to F4.
                case Keycode.DpadCenter:
                case Keycode.Enter: key = KeyCode.DpadCenter; break;
                case Keycode.Del: key = KeyCode.Backspace; break;
                case Keycode.Num0: key = KeyCode.Num0; break;
                case Keycode.Num1: key = KeyCode.Num1; break;
                case Keycode.Num2: key = KeyCode.Num2; break;
                case Keycode.Num3: key = KeyCode.Num3; break;
                case Keycode.Num4: key = KeyCode.Num4; break;
                case Keycode.Num5: key = KeyCode.Num5; break;
                case Keycode.Num6: key = KeyCode.Num6; break;
                case Keycode.Num7: key = KeyCode.Num7; break;
                case Keycode.Num8: key = KeyCode.Num8; break;
                case Keycode.Num9: key = KeyCode.Num9; break;
                case Keycode.ProgRed: key = KeyCode.F1; break;
                case Keycode.ProgGreen: key = KeyCode.F2; break;
                case Keycode.ProgYellow: key = KeyCode.F3; break;
                case Keycode.ProgBlue: key = KeyCode.F4; break;
                case Keycode.MediaPlay: key = KeyCode.MediaPlay; break;
                case Keycode.MediaStop: key = KeyCode.MediaStop; break;
                case Keycode.MediaPause: key = KeyCode.MediaPause; break;
                case Keycode.MediaPlayPause: key = KeyCode.MediaPlayPause; break;
                case Keycode.MediaNext: key = KeyCode.MediaNext; break;
                case Keycode.MediaPrevious: key = KeyCode.MediaPrevious; break;
                case Keycode.MediaFastForward: key = KeyCode.MediaFastForward; break;
                case Keycode.MediaRewind: key = KeyCode.MediaRewind; break;
                case Keycode.PageDown: key = KeyCode.PageDown; break;
                case Keycode.PageUp: key = KeyCode.PageUp; break;
                case Keycode.ChannelUp: key = KeyCode.ChannelUp; break;
                case Keycode.ChannelDown: key = KeyCode.ChannelDown; break;
                }
            // For a mapped key on a PhysKeyContentPage, returning true keeps base.OnKeyUp from
            // also handling it. Unmapped keys, or any other page type, go to the base class.
            if (!(key == (KeyCode)(-1)))
            {
                if (Element is PhysKeyContentPage)
                {
                    isHandled = true;
                    (Element as PhysKeyContentPage).OnKeyUp(new PhysKeyContentPage.KeyEventArgs(key));
                }
            }

            return isHandled || base.OnKeyUp(keyCode, e);

        }

        public override bool DispatchKeyEvent(KeyEvent e)
        {
            // The key-down of D-pad up is consumed and not dispatched further. Its key-up still
            // goes through base dispatch as usual.
            if (e.Action == KeyEventActions.Down)
            {
                switch (e.KeyCode)
                {
                    case Keycode.DpadUp:
                        {
                            return true;
                        }
                }
            }

            return base.DispatchKeyEvent(e);
        }
    }
}
