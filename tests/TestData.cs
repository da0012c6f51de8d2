using System.IO;

namespace Tests
{
    /// <summary>Paths of the test data files and a fresh temporary folder per test.</summary>
    static class TestData
    {
        public static string Path(string name)
        {
            return System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(TestData).Assembly.Location), "data", name);
        }

        public static string NewDir()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "matrixtests", System.Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir + System.IO.Path.DirectorySeparatorChar;
        }
    }
}
