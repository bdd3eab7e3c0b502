/*
 * Defines the managed and native shapes used with the macOS Authorization API, plus a disposable
 * wrapper around a native authorization reference. AuthorizationItem and AuthorizationItemSet
 * mirror native structs. Their strings and item arrays live in unmanaged memory that their dtor
 * methods free with FreeHGlobal. Authorization runs a tool with elevated rights.
 */
namespace Unity.Licensing.Platform.MacOS;

using System.Runtime.InteropServices;

public class AuthorizationParameters
{
    public string PathToSystemPrivilegeTool;
    public string Prompt;
    public string IconPath;
}

public class AuthorizationEnvironment
{
    public string Username;
    public string Password;
    public bool AddToSharedCredentialPool;
}

[StructLayout(LayoutKind.Sequential)]
internal struct AuthorizationItem
{
    public IntPtr name;
    public IntPtr valueLen;
    public IntPtr value;
    public int flags;

    /// <summary>
    /// Zero pointers are skipped, so an item without a value frees only its name.
    /// </summary>
    public void dtor()
    {
        if (name != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(name);
        }

        if (value != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(value);
        }
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct AuthorizationItemSet
{
    public int count;
    public unsafe AuthorizationItem* items;

    public unsafe AuthorizationItemSet()
    {
        count = 0;
        items = null;
    }

    /// <summary>
    /// Frees each of the first count items, then the array itself; a null array returns at once.
    /// </summary>
    public void dtor()
    {
        unsafe
        {
            if (items == null)
            {
                return;
            }

            for (var i = 0; i < count; i++)
            {
                items[i].dtor();
            }

            Marshal.FreeHGlobal((IntPtr)items);
        }
    }
}

public sealed partial class Authorization : IDisposable
{
    readonly IntPtr Handle = IntPtr.Zero;

    internal Authorization(IntPtr handle)
    {
        this.Handle = handle;
    }

    public AuthorizationStatus ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args,
        ref IntPtr pipe)
    {
        string[] argsForOsx;

        // The native call needs a null-terminated argv. Null stays null, and an empty array
        // becomes one null slot. An array without a trailing null gets one appended, so {"-p",
        // "x"} becomes {"-p", "x", null}, and one already ending in null passes through.
        if (args == null)
        {
            argsForOsx = null;
        }
        else
        {
            if (args.Length == 0)
            {
                argsForOsx = new string[1];
            }
            else if (args[args.Length - 1] != null)
            {
                argsForOsx = new string[args.Length + 1];
                args.CopyTo(argsForOsx, 0);
            }
            else
            {
                argsForOsx = args;
            }
        }

        return NativeMethods.AuthorizationExecuteWithPrivileges(this.Handle, pathToTool, flags,
            argsForOsx, ref pipe);
    }

    public void Dispose()
    {
        // Frees the reference and destroys its rights; a zero handle frees nothing.
        if (this.Handle != IntPtr.Zero)
        {
            NativeMethods.AuthorizationFree(this.Handle, AuthorizationFlags.DestroyRights);
        }
    }

    public static Authorization Create(AuthorizationFlags flags)
    {
        return Create(null, null, flags);
    }

    /// <summary>
    /// A null value leaves the value pointer zero and its length zero.
    /// </summary>
    static void EncodeString(ref AuthorizationItem item, string key, string value)
    {
        unsafe
        {
            item.name = Marshal.StringToHGlobalAuto(key);
            item.valueLen = 0;
            item.value = IntPtr.Zero;
            if (value != null)
            {
                item.value = Marshal.StringToHGlobalAuto(value);
                item.valueLen = value.Length;
            }
        }
    }
}
