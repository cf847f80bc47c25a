/*
 * Runs the installer in a scratch folder and checks which payload sets reach the new volume. It
 * also checks that a missing payload file stops the install before it completes.
 */
using System.IO;
using Xunit;

namespace Installer.Tests
{
    //
    // The files each mode installs, from c:\windows\MellaDor\
    //
    public class FilesTests
    {
        [Fact]
        public void SupportEnvironmentCopiesBothSets()
        {
            using (Scratch Host = new Scratch())
            {
                // With -uefisupport both the SystemDiags and BIOSUpdate sets are copied; 104857600
                // bytes is 100 MiB.
                Assert.Equal(0, Host.Run("-s -hdd -uefisupport -size=104857600"));

                Assert.True(Host.Copied("D:\\\\MellaDor\\SystemDiags", Scratch.SystemDiagsFiles));
                Assert.True(Host.Copied("D:\\\\MellaDor\\BIOSUpdate", Scratch.BiosUpdateFiles));
                Assert.Contains("All Files Copied Successfully.", Host.Log);
            }
        }

        [Fact]
        public void MissingPayloadFileAbortsTheInstallation()
        {
            using (Scratch Host = new Scratch())
            {
                // This is the same path Scratch wrote the payload to, so one SystemDiags file is
                // gone before the run.
                File.Delete(Path.Combine(Host.Folder, "c:\\windows\\MellaDor\\VideoMem32.udm"));

                Host.Run("-s -hdd -sysdiags -size=104857600");

                Assert.Contains("Files to copy not found.  Aborting Installation.", Host.Log);
                Assert.DoesNotContain("Installation Completed.", Host.Log);
            }
        }
    }
}
