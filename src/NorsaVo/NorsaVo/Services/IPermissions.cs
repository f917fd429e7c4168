/*
 * Declares a check, a should-show-rationale query and a request for each of two permissions:
 * record audio and exact alarms.
 */
namespace NorsaVo.Services
{
    public interface IPermissions
    {
        bool HasRecordAudioPermission();
        bool ShouldShowRecordAudioPermissionRationale();
        void RequestRecordAudioPermission();
        bool HasSheduleExactAlarmPermission();
        bool ShouldShowSheduleExactAlarmPermissionRationale();
        void RequestSheduleExactAlarmPermission();
    }
}
