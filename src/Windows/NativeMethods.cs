/*
 * Declares kernel32 calls and the enums and structs they marshal. They open a handle, query a
 * storage device's descriptor through DeviceIoControl, and read memory status. Each enum carries
 * only the values the declarations use, and the structs follow the winioctl.h and sysinfoapi.h
 * layouts.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Microsoft.Win32.SafeHandles;

namespace Unity.Licensing.Platform.Windows;

/// <summary>
/// kernel32 functions, as declared in fileapi.h, ioapiset.h and sysinfoapi.h
/// </summary>
[SupportedOSPlatform("windows")]
internal static class NativeMethods
{
    const string k_Kernel32 = "kernel32.dll";

    /// <summary>
    /// With SetLastError, Marshal.GetLastWin32Error gives the cause when the returned handle is
    /// invalid. SafeFileHandle closes the handle when it is disposed.
    /// </summary>
    [DllImport(k_Kernel32, EntryPoint = "CreateFileW", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFileHandle CreateFile(
        string path,
        uint dwDesiredAccess,
        EFileShare dwShareMode,
        IntPtr lpSecurityAttributes,
        ECreationDisposition dwCreationDisposition,
        EFileAttributes dwFlagsAndAttributes,
        IntPtr hTemplateFile);

    /// <summary>
    /// The buffer sizes passed in are the struct sizes. lpBytesReturned reports how much of the
    /// output struct was filled.
    /// </summary>
    [DllImport(k_Kernel32, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool DeviceIoControl(
        SafeFileHandle hDevice,
        EIOControlCode dwIoControlCode,
        ref STORAGE_PROPERTY_QUERY lpInBuffer,
        int nInBufferSize,
        out STORAGE_DEVICE_DESCRIPTOR lpOutBuffer,
        int nOutBufferSize,
        out int lpBytesReturned,
        IntPtr lpOverlapped);

    /// <summary>
    /// The class is passed by reference, and In/Out copies the fields filled by Windows back into
    /// the object.
    /// </summary>
    [DllImport(k_Kernel32, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool GlobalMemoryStatusEx([In, Out] MEMORYSTATUSEX lpBuffer);
}

[Flags]
internal enum EFileShare : uint
{
    Read = 0x00000001,  // FILE_SHARE_READ
    Write = 0x00000002  // FILE_SHARE_WRITE
}

internal enum ECreationDisposition : uint
{
    OpenExisting = 3  // OPEN_EXISTING
}

[Flags]
internal enum EFileAttributes : uint
{
    Normal = 0x00000080  // FILE_ATTRIBUTE_NORMAL
}

/// <summary>
/// Worked value: 0x2d &lt;&lt; 16 is 0x2D0000, 0x500 &lt;&lt; 2 is 0x1400, and together they give
/// 0x2D1400, with zero method and access bits.
/// </summary>
internal enum EIOControlCode : uint
{
    // CTL_CODE(IOCTL_STORAGE_BASE, 0x0500, METHOD_BUFFERED, FILE_ANY_ACCESS)
    StorageQueryProperty = (0x0000002d << 16) | (0x0500 << 2)
}

internal enum STORAGE_PROPERTY_ID
{
    StorageDeviceProperty = 0
}

internal enum STORAGE_QUERY_TYPE
{
    PropertyStandardQuery = 0
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct STORAGE_PROPERTY_QUERY
{
    public STORAGE_PROPERTY_ID PropertyId;
    public STORAGE_QUERY_TYPE QueryType;
    /// <summary>
    /// A one-byte array, matching the BYTE[1] tail of the native struct.
    /// </summary>
    public fixed byte AdditionalParameters[1];
}

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct STORAGE_DEVICE_DESCRIPTOR
{
    public uint Version;
    public uint Size;
    public byte DeviceType;
    public byte DeviceTypeModifier;
    public byte RemovableMedia;
    public byte CommandQueueing;
    /// <summary>
    /// Each offset counts from the start of the descriptor into the raw bytes that follow, and an
    /// offset of zero means the string is absent.
    /// </summary>
    public uint VendorIdOffset;
    public uint ProductIdOffset;
    public uint ProductRevisionOffset;
    public uint SerialNumberOffset;
    public uint BusType;
    public uint RawPropertiesLength;
    // BYTE RawDeviceProperties[1] in winioctl.h: the device's strings follow the header, so room is kept for them
    public fixed byte RawDeviceProperties[1024];
}

[StructLayout(LayoutKind.Sequential)]
internal class MEMORYSTATUSEX
{
    public uint dwLength;
    public uint dwMemoryLoad;
    public ulong ullTotalPhys;
    public ulong ullAvailPhys;
    public ulong ullTotalPageFile;
    public ulong ullAvailPageFile;
    public ulong ullTotalVirtual;
    public ulong ullAvailVirtual;
    public ulong ullAvailExtendedVirtual;

    /// <summary>
    /// GlobalMemoryStatusEx needs dwLength set to the struct size before the call. Here that size
    /// is 64 bytes, from two uints and seven ulongs.
    /// </summary>
    public MEMORYSTATUSEX()
    {
        dwLength = (uint)Marshal.SizeOf<MEMORYSTATUSEX>();
    }
}
