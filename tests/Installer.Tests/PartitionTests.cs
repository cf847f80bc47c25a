/*
 * Checks how the installer makes HP_TOOLS on disk 0 through the stub machine folder. Tests edit
 * WMI instance files with Host.Set, run the installer with options, then read the resulting
 * instances, log and registry. The cases are a plain create, a refused MBR disk, shrinking a full
 * disk's main partition, and sizing from the BIOS PCID.
 */
using Microsoft.Win32;
using System.IO;
using Xunit;

namespace Installer.Tests
{
    //
    // Creating HP_TOOLS on hard drive 0, and the size it gets
    //
    public class PartitionTests
    {
        /// <summary>
        /// Bytes per MiB, used to build and compare partition sizes.
        /// </summary>
        private const long MiB = 1048576;

        [Fact]
        public void CreatesHpToolsOnDiskZeroMountsItAndCopiesTheFiles()
        {
            using (Scratch Host = new Scratch())
            {
                Assert.Equal(0, Host.Run("-s -hdd -sysdiags -size=104857600"));

                string Volume = Host.Volume("HP_TOOLS");
                Assert.Equal("FAT32", Host.Get("Win32_Volume", Volume, "FileSystem"));
                // In Win32_Volume, DriveType 3 is a local disk. Partition instance 2 is the one
                // created here, 100 MiB as asked.
                Assert.Equal("3", Host.Get("Win32_Volume", Volume, "DriveType"));
                Assert.Equal("D:", Host.Get("Win32_Volume", Volume, "DriveLetter"));
                Assert.Equal("0", Host.Get("Win32_DiskPartition", "2", "DiskIndex"));
                Assert.Equal("104857600", Host.Get("Win32_DiskPartition", "2", "Size"));
                Assert.True(Host.Copied("D:\\\\MellaDor\\SystemDiags", Scratch.SystemDiagsFiles));
                Assert.Contains("Installation Completed.", Host.Log);
            }
        }

        [Fact]
        public void MbrDiskWithFourPartitionsIsRefused()
        {
            using (Scratch Host = new Scratch())
            {
                // An MBR disk holds at most four primary partitions, so the installer exits 1
                // without creating the volume.
                Host.Set("Win32_DiskDrive", "0", "Partitions", "4");

                Assert.Equal(1, Host.Run("-s -hdd -sysdiags"));
                Assert.Null(Host.Volume("HP_TOOLS"));
                Assert.Contains("Main Drive already has four partitions.", Host.Log);
            }
        }

        // With no room left on disk 0 its largest NTFS (MBR) or Basic Data (GPT, after the EFI system partition) partition is shrunk
        [Theory]
        [InlineData("Installable File System", "0", "2")]
        [InlineData("GPT: Basic Data", "2", "3")]
        public void FullDiskHasItsMainPartitionShrunkFirst(string MainType, string Main, string Created)
        {
            using (Scratch Host = new Scratch())
            {
                // The main partition fills the disk except for 1 MiB (MBR) or 101 MiB (GPT: 1 MiB
                // plus the 100 MiB EFI system partition at instance 0).
                long MainSize = long.Parse(Host.Get("Win32_DiskDrive", "0", "Size")) - ((Main == "0") ? 1 : 101) * MiB;
                if (Main != "0")
                {
                    Host.Set("Win32_DiskPartition", "0", "Type", "GPT: System");
                    Host.Set("Win32_DiskPartition", "0", "Size", (100 * MiB).ToString());
                    // Moves instance 2 onto disk 0 as its second partition, starting just past the
                    // EFI system partition.
                    Host.Set("Win32_DiskPartition", Main, "DiskIndex", "0");
                    Host.Set("Win32_DiskPartition", Main, "Index", "1");
                    Host.Set("Win32_DiskPartition", Main, "StartingOffset", (101 * MiB).ToString());
                }
                Host.Set("Win32_DiskPartition", Main, "Type", MainType);
                Host.Set("Win32_DiskPartition", Main, "Size", MainSize.ToString());

                // 0x6400000 is 104857600, the same 100 MiB written in hex.
                Assert.Equal(0, Host.Run("-s -hdd -size=0x6400000"));

                // The main partition loses 108 MiB to make room for the 100 MiB one. The new
                // partition takes the main's type and the next instance: 2 on MBR, 3 on GPT.
                Assert.Equal((MainSize - 108 * MiB).ToString(), Host.Get("Win32_DiskPartition", Main, "Size"));
                Assert.Equal(MainType, Host.Get("Win32_DiskPartition", Created, "Type"));
                Assert.Equal((100 * MiB).ToString(), Host.Get("Win32_DiskPartition", Created, "Size"));
                Assert.NotNull(Host.Volume("HP_TOOLS"));
            }
        }

        // Without -size the BIOS PCID sets the size, recorded in MiB as HpToolsSize; no mode copies nothing
        [Theory]
        [InlineData("a1000003000000000000", 10737418240)]
        [InlineData("b0000001000000000000", 2147483648)]
        public void PcidSetsThePartitionSize(string Pcid, long Size)
        {
            using (Scratch Host = new Scratch())
            {
                Host.Set("HP_BIOSSetting", "0", "Value", Pcid);
                // The key is deleted first (false: no error if it is absent), so any HpToolsSize
                // found afterwards was written by this run.
                Registry.LocalMachine.DeleteSubKeyTree("Software\\Policies\\MellaDor\\hpDrvMntSvc", false);

                Assert.Equal(0, Host.Run("-s -hdd"));

                Assert.Equal(Size.ToString(), Host.Get("Win32_DiskPartition", "2", "Size"));
                // The size is stored as an integer count of MiB: 10737418240 gives 10240, and
                // 2147483648 gives 2048.
                Assert.Equal((int)(Size / MiB), Registry.LocalMachine.OpenSubKey("Software\\Policies\\MellaDor\\hpDrvMntSvc").GetValue("HpToolsSize"));
                Assert.False(Directory.Exists(Path.Combine(Host.Folder, "D:\\\\MellaDor")));
                Assert.Contains("Installation Completed.", Host.Log);
            }
        }
    }
}
