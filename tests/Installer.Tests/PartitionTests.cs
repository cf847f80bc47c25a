using Xunit;

namespace Installer.Tests
{
    //
    // J5: creating HP_TOOLS on hard drive 0, and J2/J3: the size it gets
    //
    public class PartitionTests
    {
        [Fact]
        public void CreatesHpToolsOnDiskZeroMountsItAndCopiesTheFiles()
        {
            using (Scratch Host = new Scratch())
            {
                Assert.Equal(0, Host.Run("-s -hdd -sysdiags -size=104857600"));

                string Volume = Host.Volume("HP_TOOLS");
                Assert.Equal("FAT32", Host.Get("Win32_Volume", Volume, "FileSystem"));
                Assert.Equal("3", Host.Get("Win32_Volume", Volume, "DriveType"));
                Assert.Equal("D:", Host.Get("Win32_Volume", Volume, "DriveLetter"));
                Assert.Equal("0", Host.Get("Win32_DiskPartition", "2", "DiskIndex"));
                Assert.Equal("104857600", Host.Get("Win32_DiskPartition", "2", "Size"));
                Assert.True(Host.Copied("D:\\\\MellaDor\\SystemDiags", Scratch.SystemDiagsFiles));
                Assert.Contains("Installation Completed.", Host.Log);
            }
        }
    }
}
