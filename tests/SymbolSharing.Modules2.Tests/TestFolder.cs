using System;
using System.IO;
using Xunit;

// The engine is a process-wide singleton.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SymbolSharing.Modules2.Tests
{
    /// <summary>
    /// A temporary folder for the files a test writes.
    /// </summary>
    public abstract class TestFolder : IDisposable
    {
        protected readonly string Folder = Directory.CreateTempSubdirectory("symbolsharing-modules").FullName;

        protected string PathOf(string Name) => Path.Combine(Folder, Name);

        public void Dispose() => Directory.Delete(Folder, true);
    }
}
