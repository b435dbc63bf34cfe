/*
 * Wraps a macOS authorization handle that is used to run a tool with elevated rights. It also
 * defines the parameter and environment holders and the native item structs, which own unmanaged
 * strings that their dtor methods free. An Authorization keeps its handle from construction until
 * Dispose frees it with DestroyRights. ExecuteWithPrivileges null-terminates the argument list
 * before passing it to the native call.
 */
using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.MacOS;

public class AuthorizationParameters
{
    public string? PathToSystemPrivilegeTool;
    public string? Prompt;
    public string? IconPath;
}

public class AuthorizationEnvironment
{
    public string? Username;
    public string? Password;
    public bool AddToSharedCredentialPool;
}

/// <summary>
/// Both pointers are allocated with Marshal's HGlobal allocators, so dtor releases them with
/// FreeHGlobal; a zero pointer is skipped.
/// </summary>
internal struct AuthorizationItem
{
    public IntPtr name;
    public IntPtr valueLen;
    public IntPtr value;
    public int flags;

    public void dtor()
    {
        if (name != IntPtr.Zero)
            Marshal.FreeHGlobal(name);
        
        if (value != IntPtr.Zero)
            Marshal.FreeHGlobal(value);
    }
}

internal unsafe struct AuthorizationItemSet
{
    public int count;
    public AuthorizationItem* items;

    public AuthorizationItemSet()
    {
        count = 0;
        items = null;
    }

    /// <summary>
    /// Frees every item's strings first and then the item array itself, so the array must come from
    /// AllocHGlobal and count must not exceed its length.
    /// </summary>
    public void dtor()
    {
        if (items == null)
            return;

        for (var i = 0; i < count; i++)
            items[i].dtor();
        
        Marshal.FreeHGlobal((IntPtr)items);
    }

}

public sealed partial class Authorization : IDisposable
{
    private IntPtr Handle = IntPtr.Zero;
    internal Authorization(IntPtr handle)
    {
        Handle = handle;
    }
    
    public AuthorizationStatus ExecuteWithPrivileges(string pathToTool, AuthorizationFlags flags, string[] args, ref IntPtr pipe)
    {
        // The native call needs a null-terminated argument vector: ["-p","x"] becomes
        // ["-p","x",null], [] becomes [null], and a null args array is passed through as null.
        var nullTerminatedArgs = args;
        if (nullTerminatedArgs is not null)
        {
            if (nullTerminatedArgs.Length == 0)
                nullTerminatedArgs = new string[]{ null! };
            else if (nullTerminatedArgs[^1] != null)
            {
                var temp = new string[nullTerminatedArgs.Length + 1];
                nullTerminatedArgs.CopyTo(temp, 0);
                nullTerminatedArgs = temp;
            }
        }
        
        return NativeMethods.AuthorizationExecuteWithPrivileges(
            Handle,
            pathToTool,
            flags,
            nullTerminatedArgs,
            ref pipe);
    }
    
    public void Dispose()
    {
        if (Handle != IntPtr.Zero)
            NativeMethods.AuthorizationFree(Handle, AuthorizationFlags.DestroyRights);
    }
    
    public static Authorization Create(AuthorizationFlags flags)
    {
        // Passes null for both of the other arguments of the three-argument overload.
        return Create(null, null, flags);
    }

    private static void EncodeString(ref AuthorizationItem item, string key, string? value)
    {
        // With a null value, name is still encoded while value and valueLen stay zero, which marks
        // an item with no data.
        item.name = Marshal.StringToHGlobalAuto(key);
        item.valueLen = 0;
        item.value = 0;

        if (value != null)
        {
            item.value = Marshal.StringToHGlobalAuto(value);
            // valueLen counts UTF-8 bytes without a terminator; for "abc" it is 3.
            item.valueLen = System.Text.Encoding.UTF8.GetByteCount(value);
        }
    }
}
