/*
 * Drives a ScrollWebView's native Android WebView from scroll requests raised by the shared
 * control: row and page steps up or down, and jumps to a given position. Handlers are attached
 * when a new element arrives, and detached from the old element and again on disposal. A step past
 * the top or bottom does not scroll and plays a short beep instead. The native background is black
 * under the dark app theme and white otherwise.
 */
using Android.Content;
using Android.Graphics;
using Android.Media;
using NorsaVo.Views.Controls;
using System;
using System.Threading.Tasks;
using Xamarin.Forms.Platform.Android;

namespace Sunny.Droid
{
    public class ScrollWebViewRenderer : WebViewRenderer
    {
        public ScrollWebViewRenderer(Context context) : base(context)
        {

        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> args)
        {
            base.OnElementChanged(args);
            if (args.NewElement != null)
            {
                (Element as ScrollWebView).ScrollRowUpRequested += OnScrollRowUp;
                (Element as ScrollWebView).ScrollRowDownRequested += OnScrollRowDown;
                (Element as ScrollWebView).ScrollPageUpRequested += OnScrollPageUp;
                (Element as ScrollWebView).ScrollPageDownRequested += OnScrollPageDown;
                (Element as ScrollWebView).ScrollToRequested += OnScrollTo;
                var color = global::Android.Graphics.Color.White;
                if (NorsaVo.App.IsAppThemeDark())
                {
                    color = global::Android.Graphics.Color.Black;
                }
                Control.SetBackgroundColor(color);
            }

            if (args.OldElement != null)
            {
                RemoveScrollWebViewHandlers(args.OldElement);
            }
        }

        /// <summary>
        /// The type check makes a null element, or one that is not a ScrollWebView, a no-op, so
        /// Dispose may pass Element as it stands.
        /// </summary>
        private void RemoveScrollWebViewHandlers(Xamarin.Forms.WebView element)
        {
            if (element is ScrollWebView)
            {
                (element as ScrollWebView).ScrollRowUpRequested -= OnScrollRowUp;
                (element as ScrollWebView).ScrollRowDownRequested -= OnScrollRowDown;
                (element as ScrollWebView).ScrollPageUpRequested -= OnScrollPageUp;
                (element as ScrollWebView).ScrollPageDownRequested -= OnScrollPageDown;
                (element as ScrollWebView).ScrollToRequested -= OnScrollTo;
            }
        }

        protected override void Dispose(bool disposing)
        {
            RemoveScrollWebViewHandlers(Element);
            base.Dispose(disposing);
        }


        void OnScrollPageUp(object sender, EventArgs e)
        {
            // A page is the WebView's current height in pixels, so a view 900 pixels tall moves
            // 900 pixels per page step.
            var offset = Control.Height;
            OnScrollUp(offset);
        }

        void OnScrollPageDown(object sender, EventArgs e)
        {
            var offset = Control.Height;
            OnScrollDown(offset);
        }

        void OnScrollTo(object sender, EventArgs e)
        {
            var arg = e as ScrollWebView.ScrollToEventArgs;
            // Coordinates go to the native WebView unchanged, so they are in its pixel units.
            Control.ScrollTo(arg.x, arg.y);
        }

        void OnScrollRowUp(object sender, EventArgs e)
        {
            // A row step is a fixed 20 pixels, whatever the text size or screen density.
            var offset = 20;
            OnScrollUp(offset);
        }

        void OnScrollRowDown(object sender, EventArgs e)
        {
            var offset = 20;
            OnScrollDown(offset);
        }

        private void OnScrollUp(int offset)
        {
            // CanScrollVertically(-1) is false at the top edge, so an up step there beeps instead
            // of scrolling.
            if (!Control.CanScrollVertically(-1))
            {
                Beep();
            }
            else
            {
                Control.ScrollBy(0, -offset);
            }
        }

        private void OnScrollDown(int offset)
        {
            // CanScrollVertically(1) checks the bottom edge the same way.
            if (!Control.CanScrollVertically(1))
            {
                Beep();
            }
            else
            {
                Control.ScrollBy(0, offset);
            }
        }

        /// <summary>
        /// Plays a 200 ms tone on the notification stream at volume 75 of 100. Failures are
        /// ignored, and the generator is always released, once the tone has played.
        /// </summary>
        private void Beep()
        {
            ToneGenerator tg = null;
            try
            {
                tg = new ToneGenerator(Stream.NotificationDefault, 75);
                tg.StartTone(Tone.CdmaAlertCallGuard, 200);
            }
            catch (Exception)
            {
            }
            finally
            {
                if (tg != null)
                {
                    // Release waits the tone's 200 ms, since releasing at once would cut the tone
                    // short. It runs as a continuation after the delay, off the calling thread.
                    Task.Delay(200).ContinueWith(t => tg.Release());
                }
            }
        }
    }
}
