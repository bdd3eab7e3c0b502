namespace Unity.Licensing.Platform.MacOS;

/// <summary>
/// Options of the Security framework's Authorization Services calls.
/// </summary>
[Flags]
public enum AuthorizationFlags
{
    None = 0,
    Defaults = 0,
    InteractionAllowed = 1 << 0,
    ExtendRights = 1 << 1,
    /// <summary>
    /// Dispose passes this, so freeing the reference also destroys the rights it obtained.
    /// </summary>
    DestroyRights = 1 << 3,
}
