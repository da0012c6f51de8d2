using System.IO;

namespace Tests
{
    /// <summary>Paths of the test data files and a fresh temporary folder per test.</summary>
    static class TestData
    {
        public static string Path(string name)
        {
            // CodeBase, not Location: the runner shadow-copies the test assembly without its data.
            string sDir = System.IO.Path.GetDirectoryName(new System.Uri(typeof(TestData).Assembly.CodeBase).LocalPath);
            return System.IO.Path.Combine(sDir, "data", name);
        }

        public static string NewDir()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "matrixtests", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
