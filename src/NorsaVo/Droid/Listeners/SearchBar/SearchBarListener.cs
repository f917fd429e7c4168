/*
 * Adapts the Leanback SearchBar listener to a single submit delegate. Only submitted queries reach
 * callers.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;

using Java.Lang;
using AndroidX.Leanback.Widget;

namespace NorsaVo.Droid.Listeners.SearchBar
{
    internal class SearchBarListener : Java.Lang.Object, AndroidX.Leanback.Widget.SearchBar.ISearchBarListener
    {
        public Action<string> OnSearchQuerySubmitAction;

        /// <summary>
        /// Keyboard dismissal and each query edit are deliberately not forwarded.
        /// </summary>
        public void OnKeyboardDismiss(string query)
        {
           
        }

        public void OnSearchQueryChange(string query)
        {
           
        }

        public void OnSearchQuerySubmit(string query)
        {
            OnSearchQuerySubmitAction?.Invoke(query);
        }
    }
}
