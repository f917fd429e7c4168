/*
 * Tests remote-key mapping, focus and the OS-version service that the app registers for
 * Xamarin.Forms pages. KeysOfMainPage subscribes to KeyUp on the current main page and returns the
 * list that the handler fills. Press dispatches a KeyEvent through the host activity and returns
 * whether it was consumed. The renderer tests build PhysKeyContentPageRenderer themselves, once
 * TestHost.Start has set up the application context.
 */
using System.Collections.Generic;

using Android.Views;
using NorsaVo.Services;
using NorsaVo.Views;
using StandIn;
using Sunny.Droid;
using Xamarin.Forms;
using Xunit;

using static NorsaVo.Views.PhysKeyContentPage;
using Application = Xamarin.Forms.Application;

namespace NorsaVo.Droid.Tests
{
    public class KeysFocusAndOSInfoTests
    {
        static List<KeyCode> KeysOfMainPage()
        {
            // The cast below throws unless MainPage is a PhysKeyContentPage, so call this before
            // MainPage is replaced.
            var keys = new List<KeyCode>();
            ((PhysKeyContentPage)Application.Current.MainPage).KeyUp += (s, e) => keys.Add(e.Key);
            return keys;
        }

        /// <summary>
        /// The action defaults to Up, because mapped keys reach the page's KeyUp on release.
        /// </summary>
        static bool Press(Host host, Keycode code, KeyEventActions action = KeyEventActions.Up) => host.Activity.DispatchKeyEvent(new KeyEvent(action, code));

        [Fact]
        public void MenuKey_IsConsumedAndItsReleaseReachesTheShownPageOnce()
        {
            var host = TestHost.Start(tv: true);
            var keys = KeysOfMainPage();

            // Menu is consumed on both down and up.
            Assert.True(Press(host, Keycode.Menu, KeyEventActions.Down));
            Assert.True(Press(host, Keycode.Menu));
            Application.Current.MainPage = new ContentPage();
            // After MainPage becomes a plain ContentPage, Menu is still consumed but no longer
            // reaches the handler on the old page, so the list holds a single Menu.
            Assert.True(Press(host, Keycode.Menu));
            // Enter on the plain page is left unconsumed.
            Assert.False(Press(host, Keycode.Enter));

            Assert.Equal(new[] { KeyCode.Menu }, keys);
        }

        [Fact]
        public void PageRenderer_MapsRemoteKeysAndLeavesOthersToTheBase()
        {
            var host = TestHost.Start(tv: true);
            var keys = KeysOfMainPage();

            // Each of these releases is consumed and forwarded: Enter becomes DpadCenter, Del
            // becomes Backspace, ProgRed becomes F1 and ProgBlue becomes F4, while the rest keep
            // their codes.
            foreach (var code in new[] { Keycode.DpadLeft, Keycode.Enter, Keycode.Del, Keycode.Num7, Keycode.ProgRed, Keycode.ProgBlue, Keycode.MediaRewind, Keycode.ChannelDown })
                Assert.True(Press(host, code));
            // The released Back key is not consumed and adds nothing to the list.
            Assert.False(Press(host, Keycode.Back));
            // Key-down events add nothing to the list either: DpadUp down is consumed, DpadDown
            // down is not.
            Assert.True(Press(host, Keycode.DpadUp, KeyEventActions.Down));
            Assert.False(Press(host, Keycode.DpadDown, KeyEventActions.Down));

            Assert.Equal(new[] { KeyCode.DpadLeft, KeyCode.DpadCenter, KeyCode.Backspace, KeyCode.Num7, KeyCode.F1, KeyCode.F4, KeyCode.MediaRewind, KeyCode.ChannelDown }, keys);
        }

        [Fact]
        public void PageRenderer_OfAnotherPageLeavesMappedKeysToTheBase()
        {
            TestHost.Start();
            var renderer = new PhysKeyContentPageRenderer(Android.App.Application.Context);
            renderer.SetElement(new ContentPage());

            // With a plain ContentPage as its element, the renderer does not consume Enter,
            // although Enter is mapped on a PhysKeyContentPage.
            Assert.False(renderer.OnKeyUp(Keycode.Enter, new KeyEvent(KeyEventActions.Up, Keycode.Enter)));
        }

        [Fact]
        public void PageRenderer_TakesFocusWhenItsCurrentPageAppears()
        {
            TestHost.Start();
            var (oldPage, newPage) = (new PhysKeyContentPage(), new PhysKeyContentPage());
            var renderer = new PhysKeyContentPageRenderer(Android.App.Application.Context);
            renderer.SetElement(oldPage);
            renderer.SetElement(newPage);
            // Focus is cleared first, so a later IsFocused can come only from an Appearing
            // handler.
            renderer.ClearFocus();

            oldPage.SendAppearing();
            // The page the renderer has moved away from no longer moves focus to it.
            Assert.False(renderer.IsFocused);
            newPage.SendAppearing();
            Assert.True(renderer.IsFocused);
        }

        [Fact]
        public void FocusButton_IsGreenWhileFocusedAndGetsItsColourBack()
        {
            TestHost.Start(tv: true);
            var button = new Button { BackgroundColor = Color.Red };
            Application.Current.MainPage = new PhysKeyContentPage { Content = button };

            Assert.True(button.Focus());
            // While focused the button is Green, and Unfocus restores the Red it had before.
            Assert.Equal(Color.Green, button.BackgroundColor);
            button.Unfocus();
            Assert.Equal(Color.Red, button.BackgroundColor);
        }

        [Fact]
        public void OSInfo_IsTheApiLevel()
        {
            TestHost.Start(api: 30);

            // Version reports the API level the host was started with.
            Assert.Equal(30, DependencyService.Get<IOSInfo>().Version);
        }
    }
}
