/*
 * Builds a macOS authorization reference. The requested right and the prompt, icon and credential
 * values are packed into unmanaged item sets, passed to AuthorizationCreate, and the returned
 * handle is wrapped. Allocate and Add fill the sets, and each set is released after the call
 * whatever its outcome.
 */
namespace Unity.Licensing.Platform.MacOS;

using System.Runtime.InteropServices;

public sealed partial class Authorization
{
    private const string k_RightExecute = "system.privilege.admin";
    private const string k_Prompt = "prompt";
    private const string k_Icon = "icon";
    private const string k_Username = "username";
    private const string k_Password = "password";
    private const string k_Shared = "shared";

    /// <summary>
    /// Creates an authorization reference with the given rights and environment.
    /// When the call fails, the handle stays zero and later calls report the error status.
    /// </summary>
    public static Authorization Create(AuthorizationParameters parameters, AuthorizationEnvironment environment,
        AuthorizationFlags flags)
    {
        unsafe
        {
            // Both sets are declared before the try, so the finally block reaches them even if a
            // step throws.
            var rights = new AuthorizationItemSet();
            var env = new AuthorizationItemSet();
            try
            {
                if (parameters != null)
                {
                    // One slot is enough, because the only right asked for is running the
                    // privileged tool at the given path.
                    Allocate(ref rights, 1);
                    Add(ref rights, k_RightExecute, parameters.PathToSystemPrivilegeTool);
                }

                if (parameters != null || environment != null)
                {
                    // Five slots cover the most items added below: prompt, icon, username,
                    // password and the shared flag. The count therefore never passes the capacity.
                    Allocate(ref env, 5);
                    Add(ref env, k_Prompt, parameters?.Prompt);
                    Add(ref env, k_Icon, parameters?.IconPath);
                    Add(ref env, k_Username, environment?.Username);
                    Add(ref env, k_Password, environment?.Password);
                    if (environment?.AddToSharedCredentialPool == true)
                    {
                        // The shared flag carries no value, so it is encoded directly, since Add
                        // would skip it for its null value.
                        EncodeString(ref env.items[env.count++], k_Shared, null);
                    }
                }

                NativeMethods.AuthorizationCreate(parameters == null ? null : &rights,
                    parameters == null && environment == null ? null : &env, flags, out var handle);
                return new Authorization(handle);
            }
            finally
            {
                rights.dtor();
                env.dtor();
            }
        }
    }

    static unsafe void Allocate(ref AuthorizationItemSet set, int capacity)
    {
        var size = sizeof(AuthorizationItem) * capacity;
        // AllocHGlobal leaves the memory uninitialised, so the slots are zeroed, and any slot not
        // filled stays zero.
        set.items = (AuthorizationItem*)Marshal.AllocHGlobal(size);
        new Span<byte>(set.items, size).Clear();
    }

    static unsafe void Add(ref AuthorizationItemSet set, string key, string value)
    {
        if (value != null)
        {
            EncodeString(ref set.items[set.count++], key, value);
        }
    }
}
