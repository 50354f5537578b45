/*
 * Finds the src folder by climbing up from the test assembly, makes it the working directory so
 * Demo's relative reads resolve, and reads private fields for tests.
 */
using System.IO;
using System.Reflection;
using LorneRel;

namespace LorneRel.Tests
{
    /// <summary>
    /// Makes the Demo as Main does, from src/, where Shaders/ and Content/ are read.
    /// </summary>
    static class Setup
    {
        public static readonly string Src = FindSrc();

        static string FindSrc()
        {
            DirectoryInfo dir = new DirectoryInfo(Path.GetDirectoryName(typeof(Setup).Assembly.Location));
            // If no ancestor has src/Shaders, Parent reaches null at the root and this throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "Shaders")))
                dir = dir.Parent;
            return Path.Combine(dir.FullName, "src");
        }

        public static Demo MakeDemo()
        {
            // The working directory is process-wide, so it must be set before Demo is built.
            Directory.SetCurrentDirectory(Src);
            return new Demo();
        }

        public static T Field<T>(object owner, string name)
        {
            // Only non-public instance fields declared on the runtime type itself are found.
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }
    }
}
