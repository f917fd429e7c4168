/*
 * Install takes a URL and returns a bool. Init registers a callback that takes Success, Failed or
 * Missing.
 */
namespace NorsaVo.Services
{
    public enum PackageInstallStatus
    {
        Success,
        Failed,
        Missing
    }

    public delegate void PackageInstallResult(PackageInstallStatus status);

    public interface IPackageInstall
    {
        void Init(PackageInstallResult onPackageInstall);
        bool Install(string url);
    }
}
