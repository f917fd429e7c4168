/*
 * Adapts Android's dialog dismiss callback to a settable C# delegate.
 */
using Android.App;
using Android.Content;

using System;

namespace NorsaVo.Droid.Listeners.Dialog
{
    internal class OnDismissListener : Java.Lang.Object, IDialogInterfaceOnDismissListener
    {
        public Action<IDialogInterface> OnDismissAction;

        public void OnDismiss(IDialogInterface dialog)
        {
            // With no action assigned, dismissal is ignored.
            OnDismissAction?.Invoke(dialog);
        }
    }
}
