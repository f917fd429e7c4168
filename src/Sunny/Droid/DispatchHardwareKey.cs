/*
 * Registered as a Xamarin.Forms dependency, it holds one key-up callback. Init replaces it, Reset
 * clears it, and OnKeyUp forwards each key to it or does nothing when none is set.
 */
using NorsaVo.Services;
using static NorsaVo.Views.PhysKeyContentPage;

[assembly: Xamarin.Forms.Dependency(typeof(Sunny.Droid.DispatchHardwareKey))]
namespace Sunny.Droid
{
    class DispatchHardwareKey : IDispatchHardwareKey
    {
        HardwareKeyUp _onHardwareKeyUp;
        public void Init(HardwareKeyUp onKeyUp)
        {
            _onHardwareKeyUp = onKeyUp;
        }

        public void OnKeyUp(KeyCode keyCode)
        {

            _onHardwareKeyUp?.Invoke(keyCode);

        }

        public void Reset()
        {
            _onHardwareKeyUp = null;
        }
    }
}
