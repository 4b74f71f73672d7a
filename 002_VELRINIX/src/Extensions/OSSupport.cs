namespace Extensions
{
    public static class OSSupport
    {
        static public bool IsWindows() { return true; }
    }
}
