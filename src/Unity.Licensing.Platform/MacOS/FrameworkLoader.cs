/*
 * Keeps a native framework loaded through dlopen while the loader is alive. The constructor throws
 * with the dlerror text if opening fails. Dispose closes the handle with dlclose, and the
 * finalizer calls Dispose for loaders never disposed, so a using block limits the framework's
 * lifetime to that block.
 */
namespace Unity.Licensing.Platform.MacOS
{
    using System;
    using System.Runtime.InteropServices;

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
            // 1 = RTLD_LAZY
            this.m_Handle = dlopen(frameworkPath, 1);
            if (this.m_Handle == IntPtr.Zero)
            {
                var err = Marshal.PtrToStringUTF8(dlerror());
                throw new Exception("Unable to load framework: " + err);
            }
        }

        // Use C# destructor syntax for finalization code.
        ~FrameworkLoader() => this.Dispose();

        public void Dispose()
        {
            // Repeat calls return early, so the handle is closed at most once.
            if (this.m_Disposed)
            {
                return;
            }

            if (this.m_Handle != IntPtr.Zero)
            {
                var result = dlclose(this.m_Handle);
                // On failure the exception leaves m_Disposed false and the finalizer unsuppressed,
                // so a later Dispose tries dlclose again.
                if (result != 0)
                {
                    var err = Marshal.PtrToStringUTF8(dlerror());
                    throw new Exception("Unable to close framework: " + err);
                }

                this.m_Handle = IntPtr.Zero;
            }

            this.m_Disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
