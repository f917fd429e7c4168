/*
 * Replaces the Android renderer for every Xamarin.Forms Button so that a focused button turns
 * green and gets back its earlier background color when focus leaves. The color is recorded when
 * an element is attached. On each element change the focus handlers move from the old element to
 * the new one, so the renderer reacts only to the button it currently draws.
 */
using Android.Content;
using Android.Runtime;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Button), typeof(NorsaVo.Droid.FocusButtonRenderer))]
namespace NorsaVo.Droid
{
    public class FocusButtonRenderer : ButtonRenderer
    {
        /// <summary>
        /// Read once when the element is attached, so View_Unfocused restores that value and not a
        /// color set on the button later.
        /// </summary>
        private Color _bgColor;

        public FocusButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null)
            {
                var element = e.NewElement;
                _bgColor = element.BackgroundColor;
                element.Focused += View_Focused;
                element.Unfocused += View_Unfocused;
            }
            if (e.OldElement != null)
            {
                var element = e.OldElement;
                element.Focused -= View_Focused;
                element.Unfocused -= View_Unfocused;
            }
        }

        void View_Unfocused(object sender, FocusEventArgs e)
        {
            (sender as Xamarin.Forms.View).BackgroundColor = _bgColor;
        }

        void View_Focused(object sender, FocusEventArgs e)
        {
            (sender as Xamarin.Forms.View).BackgroundColor = Color.Green;
        }
    }
}
