namespace PelleDor.Utils
{
    #region package_dependency
    using System.Reflection;
    using System.Threading;
    #endregion

    /// <summary>
    /// Static logging front end; every call is a no-op while the logger is null.
    /// </summary>
    public static class Log
    {
        private static ILogger Logger = new WindowsLog();

        private static readonly string TAG = Global.LOG_FOLDER_NAME;

        /// <summary>
        /// Passing null silences all logging rather than restoring the default.
        /// </summary>
        public static void SetLogger(ILogger logger)
        {
            Logger = logger;
        }

        // V
        public static void V(string tag, string message) { Logger?.V(tag, message); }
        public static void V(string message) { Logger?.V(TAG, message); }

        // V:T 
        public static void VT(string message) { Logger?.V(TAG, string.Format("t({0}): {1}", GetCurrentThreadId(), message)); }

        // V:M 
        public static void VM(string message) { Logger?.V(TAG, GetCallingMethodFullName() + ": " + message); }

        // V:T:M 
        public static void VTM(string message) { Logger?.V(TAG, string.Format("t({0})/{1}: {2}", GetCurrentThreadId(), GetCallingMethodFullName(), message)); }

        private static int GetCurrentThreadId()
        {
            return Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Frame 0 is this method, frame 1 the VM/VTM wrapper, and frame 2 its caller, so these
        /// must be called straight from the wrappers; inlining or another wrapper layer shifts the
        /// frame.
        /// </summary>
        private static string GetCallingMethodFullName()
        {

            MethodBase mth = new System.Diagnostics.StackTrace().GetFrame(2).GetMethod();
            return mth.ReflectedType.Name + "." + mth.Name;
        }
    }
}
