namespace NorsaVo.Services
{
    public enum InAppUpdateStatus
    {
        Failed,
        ImmediateUpdateAvailable,
        UpToDate
    }

    /// <summary>
    /// Gets the status of the update check and, where there is one, an error message.
    /// </summary>
    public delegate void InAppUpdateStatusCallback(InAppUpdateStatus status, string error);
}
