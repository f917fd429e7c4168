/*
 * Forwards focus changes, with the view and its new focus state, to an assignable action.
 */
using Android.Views;

using System;

namespace NorsaVo.Droid.Listeners.View
{
    public class OnFocusChangeListener : Java.Lang.Object, Android.Views.View.IOnFocusChangeListener
    {
        public Action<Android.Views.View, bool> OnFocusChangeAction;

        public void OnFocusChange(Android.Views.View v, bool hasFocus)
        {
            OnFocusChangeAction?.Invoke(v, hasFocus);
        }
    }
}
