using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The game is one process-wide singleton (Globals), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InsaneGame4.Tests
{
    static class TestSetup
    {
        /// <summary>
        /// Saved settings go to a fresh temporary folder, never to the user's own.
        /// </summary>
        [ModuleInitializer]
        internal static void initialise()
        {
            string root = Path.Combine(Path.GetTempPath(), "InsaneGame4.Tests." + Environment.ProcessId);
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("INSANEGAME_STORAGE_ROOT", root);
        }
    }
}
