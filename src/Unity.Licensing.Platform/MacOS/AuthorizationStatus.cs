namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// Status codes (OSStatus) of the Security framework's Authorization Services calls.
/// </summary>
public enum AuthorizationStatus
{
    /// <summary>
    /// OsxNativeBindings casts these values to int and returns them, and OsxPermissionHelper
    /// compares them back.
    /// </summary>
    Success = 0,

    /// <summary>The user cancelled the password prompt.</summary>
    Canceled = -60006,
}
