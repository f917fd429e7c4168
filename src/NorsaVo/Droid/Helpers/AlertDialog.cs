/*
 * Shows a modal alert titled with the server_error_title string, giving the message and a single
 * Ok button wired to the caller's handler.
 */
using System;

using Android.App;
using Android.Content;
using Android.Views;

namespace NorsaVo.Droid.Helpers
{
    internal class AlertDialog
	{
        public static Android.App.AlertDialog ShowAlertDialog(string message, EventHandler<DialogClickEventArgs> handler)
        {
            var context = MainActivity.Current;
            Android.App.AlertDialog.Builder alert = new Android.App.AlertDialog.Builder(context);
            string title = context.GetString(Resource.String.server_error_title);
            alert.SetTitle(title);
            alert.SetMessage(message);
            alert.SetPositiveButton("Ok", handler);
            Android.App.AlertDialog alertDialog = alert.Create();
            alertDialog.Show();
            // The dialog is already showing; it is returned so the caller can dismiss or inspect
            // it.
            return alertDialog;
        }
    }
}
