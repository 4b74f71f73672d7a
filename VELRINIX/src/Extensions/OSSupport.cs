/*
 * Reports whether the process runs on a Windows NT-family platform.
 */
namespace Extensions
{
    public static class OSSupport
    {
        static public bool IsWindows() { return System.Environment.OSVersion.Platform == System.PlatformID.Win32NT; }
    }
}
