/*
 * Loads a native library with dlopen and keeps the handle until Dispose or the finalizer calls
 * dlclose. Failures on open or close throw with the dlerror text. The m_Disposed flag makes
 * repeated Dispose calls do nothing.
 */
using System.Runtime.InteropServices;

namespace Unity.Licensing.Platform.MacOS;

public partial class FrameworkLoader : IDisposable
{
    private IntPtr m_Handle;
    private bool m_Disposed;

    [LibraryImport("libdl.dylib", EntryPoint = "dlclose")]
    private static partial int dlclose(IntPtr handle);

    [LibraryImport("libdl.dylib", EntryPoint = "dlerror")]
    private static partial IntPtr dlerror();

    [LibraryImport("libdl.dylib", EntryPoint = "dlopen", StringMarshalling = StringMarshalling.Utf8)]
    private static partial IntPtr dlopen(string path, int mode);
        
    public FrameworkLoader(string frameworkPath)
    {
        // Mode 1 is RTLD_LAZY, so symbols are resolved only when they are first used.
        m_Handle = dlopen(frameworkPath, 1);
        if (m_Handle == IntPtr.Zero)
        {
            var err = Marshal.PtrToStringUTF8(dlerror());
            throw new Exception("Unable to load framework: " + err);
        }
    }

    ~FrameworkLoader()
    {
        Dispose();
    }

    public void Dispose()
    {
        if (m_Disposed)
            return;
            
        if (m_Handle != IntPtr.Zero)
        {
            var result = dlclose(m_Handle);
            // On failure the handle and flag are left as they were, so a later Dispose tries
            // dlclose again.
            if (result != 0)
            {
                var err = Marshal.PtrToStringUTF8(dlerror());
                throw new Exception("Unable to close framework: " + err);
            }
            m_Handle = IntPtr.Zero;
        }
        m_Disposed = true;
        GC.SuppressFinalize(this);
    }
}
