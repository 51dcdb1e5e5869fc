/*
 * P/Invoke declarations for the Win32 calls around an OpenGL window: getting a window's device
 * context, sending mouse messages, loading and freeing a module, and choosing, describing and
 * setting a pixel format, then swapping buffers. Each class groups the imports of one system DLL.
 */
using System;
using System.Runtime.InteropServices;

namespace Gsi.Framework.Native
{
    /// <summary>
    /// Window device context access.
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// EntryPoint binds the managed name GetHdc to the user32 export GetDC.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetDC")]
        public static extern IntPtr GetHdc(IntPtr hWnd);
    }

    /// <summary>
    /// user32 window messages.
    /// </summary>
    public static class User32NativeMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, WindowMessage msg, int wParam, int lParam);
    }

    /// <summary>
    /// Only three mouse messages, with their Win32 values.
    /// </summary>
    public enum WindowMessage
    {
        WM_MOUSEMOVE = 0x0200,
        WM_LBUTTONDOWN = 0x0201,
        WM_LBUTTONUP = 0x0202
    }

    /// <summary>
    /// kernel32 module loading.
    /// </summary>
    public static class Kernel32NativeMethods
    {
        /// <summary>
        /// SetLastError lets a caller read the failure code through Marshal.GetLastWin32Error right
        /// after a failed call.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool FreeLibrary(IntPtr hModule);
    }

    /// <summary>
    /// gdi32 pixel format and buffer swap.
    /// </summary>
    public static class Gdi32NativeMethods
    {
        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int ChoosePixelFormat(IntPtr hdc, ref PixelFormatDescriptor pfd);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern int DescribePixelFormat(IntPtr hdc, int iPixelFormat, int nBytes, ref PixelFormatDescriptor pfd);

        [DllImport("gdi32.dll", SetLastError = true)]
        public static extern bool SetPixelFormat(IntPtr hdc, int format, ref PixelFormatDescriptor pfd);

        [DllImport("gdi32.dll")]
        public static extern bool SwapBuffers(IntPtr hdc);
    }
}
