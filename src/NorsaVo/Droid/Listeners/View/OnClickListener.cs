/*
 * Wraps Android's click callback in a C# delegate field. Clicks are dropped while it is unset.
 */
using Android.Views;

using System;

namespace NorsaVo.Droid.Listeners.View
{
    public class OnClickListener : Java.Lang.Object, Android.Views.View.IOnClickListener
    {
        public delegate void OnClickEvent(Android.Views.View v);

        public OnClickEvent OnClickAction;

        public void OnClick(Android.Views.View v)
        {
            OnClickAction?.Invoke(v);
        }
    }
}
