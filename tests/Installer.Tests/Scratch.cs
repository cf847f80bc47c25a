using System;
using System.IO;

namespace Installer.Tests
{
    //
    // Where the project's files are, seen from the test assembly
    //
    public static class Scratch
    {
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
    }
}
