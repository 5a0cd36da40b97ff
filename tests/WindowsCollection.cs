using System;
using System.IO;
using Xunit;

namespace Valravia.PowerManagement.Tests
{
    /// <summary>
    /// The tests share one Windows stand-in and one Personal folder, so they run one at a time.
    /// The Personal folder is a temporary one, removed when the tests end; the program's user
    /// files land beside it.
    /// </summary>
    [CollectionDefinition(Name)]
    public class WindowsCollection : ICollectionFixture<WindowsCollection.TemporaryHome>
    {
        public const string Name = "Windows";

        public class TemporaryHome : IDisposable
        {
            private static readonly string root = Path.Combine(Path.GetTempPath(), "power-management-tests-" + Guid.NewGuid().ToString("N"));

            [System.Runtime.CompilerServices.ModuleInitializer]
            internal static void UseTemporaryHome()
            {
                Environment.SetEnvironmentVariable("HOME", Path.Combine(root, "home"));
                Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            }

            public void Dispose()
            {
                Directory.Delete(root, true);
            }
        }
    }
}
