using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Installer.Tests
{
    //
    // A scratch working folder holding a copy of stubs/machine and the payload files, where
    // Installer.exe runs through stubs/run as a user would start it
    //
    public class Scratch : IDisposable
    {
        /// <summary>
        /// Assumes the test binaries sit five folders below the repository root; a deeper or
        /// shallower output path breaks every path built from this.
        /// </summary>
        public static readonly string RepoRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));

        public static readonly string[] SystemDiagsFiles = { "SystemDiags.efi", "SystemDiags.sig", "SystemDiags.s09", "CryptRSA.efi", "VideoMem.udm",
            "SystemDiags32.efi", "SystemDiags32.sig", "SystemDiags32.s09", "CryptRSA32.efi", "VideoMem32.udm" };

        public static readonly string[] BiosUpdateFiles = { "HpBiosUpdate.efi", "HpBiosUpdate.sig", "HpBiosUpdate.s09", "CryptRSA.efi",
            "HpBiosUpdate32.efi", "HpBiosUpdate32.sig", "HpBiosUpdate32.s09", "CryptRSA32.efi" };

        /// <summary>
        /// A new folder per instance, so runs do not share machine state or payload.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString());

        public Scratch()
        {
            string Sample = Path.Combine(RepoRoot, "stubs/machine");
            foreach (string File in Directory.GetFiles(Sample, "*", SearchOption.AllDirectories))
            {
                // Keeps the path relative to stubs/machine; the + 1 drops the separator after it.
                string Copy = Path.Combine(Folder, "machine", File.Substring(Sample.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(Copy));
                System.IO.File.Copy(File, Copy);
            }
            // Union drops the CryptRSA files that both sets list, so each is written once.
            foreach (string Name in SystemDiagsFiles.Union(BiosUpdateFiles))
            {
                // Written under the path the installer reads from, relative to Folder, which Run
                // makes its working directory.
                System.IO.File.WriteAllText(Path.Combine(Folder, "c:\\windows\\MellaDor\\" + Name), Name);
            }
        }

        // Runs Installer.exe with these options; returns its exit code
        public int Run(string Options)
        {
            ProcessStartInfo Start = new ProcessStartInfo(Path.Combine(RepoRoot, "stubs/run"),
                "mono \"" + typeof(InstallPath).Assembly.Location + "\" " + Options);
            // Required for EnvironmentVariables to reach the new process.
            Start.UseShellExecute = false;
            Start.WorkingDirectory = Folder;
            // Points the run at this instance's copy of stubs/machine, the same files Get and Set
            // read and change.
            Start.EnvironmentVariables["STANDIN_MACHINE"] = Path.Combine(Folder, "machine");

            using (Process Installer = Process.Start(Start))
            {
                // No timeout: a run that never exits hangs the test.
                Installer.WaitForExit();
                return (Installer.ExitCode);
            }
        }

        public string Log
        {
            get { return (File.ReadAllText(Path.Combine(Folder, "c:\\windows\\MellaDor\\Installer.log"))); }
        }

        // A property of a WMI instance in the machine folder; null where it has none
        public string Get(string Class, string Instance, string Property)
        {
            string File = Path.Combine(Folder, "machine", Class, Instance, Property);
            // Trim drops surrounding whitespace such as a trailing newline, so values compare as
            // plain strings.
            return (System.IO.File.Exists(File) ? System.IO.File.ReadAllText(File).Trim() : null);
        }

        // Sets a property of a WMI instance in the machine folder; null removes it
        public void Set(string Class, string Instance, string Property, string Value)
        {
            string File = Path.Combine(Folder, "machine", Class, Instance, Property);
            Directory.CreateDirectory(Path.GetDirectoryName(File));
            if (Value == null)
                System.IO.File.Delete(File);
            else
                System.IO.File.WriteAllText(File, Value);
        }

        // The Win32_Volume instance with this label
        public string Volume(string Label)
        {
            return (Directory.GetDirectories(Path.Combine(Folder, "machine/Win32_Volume")).Select(Path.GetFileName)
                .SingleOrDefault(Instance => Get("Win32_Volume", Instance, "Label") == Label));
        }

        // Whether every one of these payload files was copied to Folder (a path on the volume)
        public bool Copied(string Target, string[] Files)
        {
            return (Files.All(Name => File.Exists(Path.Combine(Folder, Target + "\\" + Name))));
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
