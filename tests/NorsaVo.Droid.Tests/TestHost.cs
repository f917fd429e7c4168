using System;

using StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorsaVo.Droid.Tests
{
    static class TestHost
    {
        /// <summary>
        /// A new stand-in device, set up by configure, with MainActivity launched on it as Android
        /// starts the app and the main looper run.
        /// </summary>
        public static Host Start(Action<Host> configure = null, bool tv = false, int api = 33)
        {
            var host = Host.Reset();
            host.IsTV = tv;
            host.ApiLevel = api;
            configure?.Invoke(host);
            host.Launch<MainActivity>();
            host.Advance(0);
            return host;
        }
    }
}
