using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Acquisition_Agent.Win32
{
    /// <summary>
    /// kernel32 declarations. Where Mono on Linux has no such call, the method takes a working
    /// Linux path instead (see each one).
    /// </summary>
    public static class Kernel32
    {
        public delegate bool ConsoleCtrlDelegate(CtrlTypes ctrlType);

        public enum CtrlTypes : uint
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6
        }

        [Flags]
        public enum LoadLibraryFlags : uint
        {
            DONT_RESOLVE_DLL_REFERENCES = 0x00000001,
            LOAD_LIBRARY_AS_DATAFILE = 0x00000002,
            LOAD_WITH_ALTERED_SEARCH_PATH = 0x00000008,
            LOAD_LIBRARY_SEARCH_DLL_LOAD_DIR = 0x00000100,
            LOAD_LIBRARY_SEARCH_APPLICATION_DIR = 0x00000200,
            LOAD_LIBRARY_SEARCH_USER_DIRS = 0x00000400,
            LOAD_LIBRARY_SEARCH_SYSTEM32 = 0x00000800,
            LOAD_LIBRARY_SEARCH_DEFAULT_DIRS = 0x00001000
        }

        internal static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// The session attached to the physical console. Linux has no console sessions: every
        /// process counts as being in the active one, so this process's session is returned.
        /// </summary>
        public static uint WTSGetActiveConsoleSessionId()
        {
            return IsWindows ? NativeWTSGetActiveConsoleSessionId() : (uint)Process.GetCurrentProcess().SessionId;
        }

        /// <summary>
        /// Takes the system-wide mutex of this name, as new Mutex(true, name, out createdNew):
        /// createdNew tells whether no other process held it. Mono does not share named mutexes
        /// between processes, so on Linux the mutex is an exclusive flock on a file named after it
        /// and the user (as a Windows mutex is the session's) in the temp folder, which the system
        /// frees when the holder ends. Dispose releases it.
        /// </summary>
        public static IDisposable CreateMutex(string name, out bool createdNew)
        {
            if (IsWindows)
            {
                return new Mutex(true, name, out createdNew);
            }

            var lockFile = new FileLockMutex(Path.Combine(Path.GetTempPath(), $"{name}_{Environment.UserName}.lock".Replace(' ', '_')));
            createdNew = lockFile.IsOwned;
            return lockFile;
        }

        [DllImport("kernel32.dll", EntryPoint = "WTSGetActiveConsoleSessionId")]
        private static extern uint NativeWTSGetActiveConsoleSessionId();

        /// <summary>
        /// Attaches this process to the console of another. Linux has no consoles to attach: false,
        /// and the caller ends that process its other way.
        /// </summary>
        public static bool AttachConsole(uint dwProcessId)
        {
            return IsWindows && NativeAttachConsole(dwProcessId);
        }

        [DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
        private static extern bool NativeAttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeConsole();

        [DllImport("kernel32.dll")]
        public static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate handlerRoutine, bool add);

        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GenerateConsoleCtrlEvent(CtrlTypes dwCtrlEvent, uint dwProcessGroupId);

        /// <summary>
        /// Loads a library so that the imports naming it bind to this file. On Linux, Mono binds
        /// imports to lib&lt;name&gt;.so by itself; the library is opened with dlopen to check it.
        /// </summary>
        public static IntPtr LoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags)
        {
            return IsWindows ? NativeLoadLibraryEx(lpFileName, hReservedNull, dwFlags) : dlopen(lpFileName, RTLD_NOW);
        }

        private const int RTLD_NOW = 2;

        [DllImport("kernel32.dll", EntryPoint = "LoadLibraryEx", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr NativeLoadLibraryEx(string lpFileName, IntPtr hReservedNull, LoadLibraryFlags dwFlags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int cchBuffer);

        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        public static extern void MoveMemory(IntPtr destination, IntPtr source, int length);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateFile(string lpFileName, [MarshalAs(UnmanagedType.U4)] FileAccess dwDesiredAccess,
            [MarshalAs(UnmanagedType.U4)] FileShare dwShareMode, IntPtr lpSecurityAttributes,
            [MarshalAs(UnmanagedType.U4)] FileMode dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool DeviceIoControl(IntPtr hDevice, uint dwIoControlCode, IntPtr lpInBuffer, uint nInBufferSize,
            IntPtr lpOutBuffer, uint nOutBufferSize, out uint lpBytesReturned, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CancelIoEx(IntPtr hFile, IntPtr lpOverlapped);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// An exclusive, non-blocking flock held on an open file descriptor.
        /// </summary>
        private sealed class FileLockMutex : IDisposable
        {
            private const int O_RDONLY = 0;
            private const int O_CREAT = 0x40;
            private const int LOCK_EX = 2;
            private const int LOCK_NB = 4;
            private int _fileDescriptor;

            public FileLockMutex(string path)
            {
                _fileDescriptor = open(path, O_RDONLY | O_CREAT, 0x1B6);
                if (_fileDescriptor < 0)
                {
                    throw new IOException($"Could not open the lock file {path}.");
                }

                IsOwned = flock(_fileDescriptor, LOCK_EX | LOCK_NB) == 0;
            }

            public bool IsOwned { get; }

            public void Dispose()
            {
                if (_fileDescriptor >= 0)
                {
                    close(_fileDescriptor);
                    _fileDescriptor = -1;
                }
            }

            [DllImport("libc", SetLastError = true)]
            private static extern int open(string pathname, int flags, int mode);

            [DllImport("libc", SetLastError = true)]
            private static extern int flock(int fd, int operation);

            [DllImport("libc")]
            private static extern int close(int fd);
        }
    }
}
