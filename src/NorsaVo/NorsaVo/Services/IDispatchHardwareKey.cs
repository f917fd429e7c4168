/*
 * Declares how physical key-up events pass to a registered HardwareKeyUp callback.
 */
using static NorsaVo.Views.PhysKeyContentPage;

namespace NorsaVo.Services
{
    public interface IDispatchHardwareKey
    {
        void Init(HardwareKeyUp onKeyUp);
        void OnKeyUp(KeyCode keyCode);
        void Reset();
    }
}
