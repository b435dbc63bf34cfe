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
    public AuthorizationItem* ptrToAuthorization;

    public AuthorizationItemSet()
    {
        count = 0;
        ptrToAuthorization = null;
    }

    public void dtor()
    {
        if ((IntPtr)ptrToAuthorization == IntPtr.Zero)
            return;

        for (var i = 0; i < count; i++)
            ptrToAuthorization[i].dtor();
        
        Marshal.FreeHGlobal((IntPtr)ptrToAuthorization);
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
        var betterArgs = args;
        if (betterArgs is not null)
        {
            if (betterArgs.Length == 0)
                betterArgs = new string[]{ null! };
            else if (betterArgs[^1] != null)
            {
                var temp = new string[betterArgs.Length + 1];
                betterArgs.CopyTo(temp, 0);
                betterArgs = temp;
            }
        }
        
        return NativeMethods.AuthorizationExecuteWithPrivileges(
            Handle,
            pathToTool,
            flags,
            betterArgs,
            ref pipe);
    }
    
    public void Dispose()
    {
        if (Handle != IntPtr.Zero)
            NativeMethods.AuthorizationFree(Handle, AuthorizationFlags.DestroyRights);
    }
    
    public static Authorization Create(AuthorizationFlags flags)
    {
        return Create(null, null, flags);
    }

    private static void EncodeString(ref AuthorizationItem item, string key, string? value)
    {
        item.name = Marshal.StringToHGlobalAuto(key);
        item.valueLen = 0;
        item.value = 0;

        if (value != null)
        {
            item.value = Marshal.StringToHGlobalAuto(value);
            item.valueLen = System.Text.Encoding.UTF8.GetByteCount(value);
        }
    }
}
