namespace de.dordato.util
{
    /// <summary>
    /// Version of this library. The name hides System.Version inside the namespace
    /// de.dordato.util, so code there writes System.Version for the framework type.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// The assembly version of the library, e.g. "1.0.0.0".
        /// </summary>
        public static string CurrentVersion
        {
            get { return typeof(Version).Assembly.GetName().Version.ToString(); }
        }
    }
}
