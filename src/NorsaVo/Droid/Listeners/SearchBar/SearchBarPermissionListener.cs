/*
 * Passes the Leanback SearchBar's request for audio permission to an assignable action, leaving
 * the actual permission request to the caller.
 */
using Android.App;
using Android.Content;

using AndroidX.Leanback.Widget;

using Java.Lang;

using System;

namespace NorsaVo.Droid.Listeners.SearchBar
{
    public class SearchBarPermissionListener : Java.Lang.Object, AndroidX.Leanback.Widget.SearchBar.ISearchBarPermissionListener
    {
        public Action OnRequestAudioPermissionAction;
        public void RequestAudioPermission()
        {
            OnRequestAudioPermissionAction?.Invoke();
        }
    }
}
