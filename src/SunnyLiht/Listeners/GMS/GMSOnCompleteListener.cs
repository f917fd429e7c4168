/*
 * Java-side completion listener for Play services tasks. It passes the finished task to a settable
 * delegate and does nothing when none is set.
 */
using Android.Gms.Tasks;
using Java.Lang;
using System;

namespace SunnyLiht.Listeners.GMS
{
    class GMSOnCompleteListener : Java.Lang.Object, IOnCompleteListener
    {
        public Action<Task> OnCompleteAction;

        void IOnCompleteListener.OnComplete(Task task)
        {
            OnCompleteAction?.Invoke(task);
        }
    }
}
