/*
 * Declares a single read-only integer property, Version.
 */
namespace NorsaVo.Services
{
    public interface IOSInfo
    {
        int Version { get; }
    }
}
