/*
 * Three handlers, whose parameters fit the AppDomain unhandled-exception, TaskScheduler
 * unobserved-task-exception and Android RaiseThrowable events, each pass their own name and the
 * exception to Write, which logs both at error level under MainActivity.TAG.
 */
using System;
using System.Threading.Tasks;

using Android.Runtime;
using Android.Util;

namespace NorsaVo.Droid
{
    /// <summary>
    /// Writes exceptions that nothing caught to the device log, so that a crash leaves a trace.
    /// </summary>
    public static class CrashLog
    {
        public static void CurrentDomainOnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed object, so a thrown object that is not an Exception becomes
            // null here and is logged as ''.
            Write(nameof(CurrentDomainOnUnhandledException), e.ExceptionObject as Exception);
        }

        public static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Write(nameof(TaskSchedulerOnUnobservedTaskException), e.Exception);
        }

        public static void AndroidEnvironmentUnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            Write(nameof(AndroidEnvironmentUnhandledExceptionRaiser), e.Exception);
        }

        static void Write(string source, Exception exception)
        {
            Log.Error(MainActivity.TAG, $"CrashLog.{source}(), error: '{exception}'");
        }
    }
}
