/*
 * Covers volumes the installer reuses or prepares instead of creating HP_TOOLS on disk 0: an
 * existing HP_TOOLS volume, the USB disk's volume or a new partition on it, and the EFI system
 * partition. Most tests reshape the stub machine's WMI instance files, run the installer, and
 * inspect instances and copied files in the scratch folder.
 */
using System.IO;
using Xunit;

namespace Installer.Tests
{
    //
    // An existing HP_TOOLS volume, the USB drive, the EFI system partition
    //
    public class VolumeTests
    {
        // Used as it is with its letter, mounted at a free letter, or with -noletter at a folder unmounted after
        [Theory]
        [InlineData("F:", "", "F:\\\\MellaDor", "F:")]
        [InlineData(null, "", "D:\\\\MellaDor", "D:")]
        [InlineData(null, "-noletter", "\\HP_TOOLS_tempmount\\\\MellaDor", null)]
        public void ExistingHpToolsVolumeIsUsed(string Letter, string Options, string Target, string LetterAfter)
        {
            using (Scratch Host = new Scratch())
            {
                Host.Set("Win32_Volume", "2", "DeviceID", "\\\\?\\Volume{0d5e9a8c-0000-0000-0000-100000000000}\\");
                Host.Set("Win32_Volume", "2", "Label", "HP_TOOLS");
                Host.Set("Win32_Volume", "2", "DriveType", "3");
                // A null letter removes the DriveLetter property, so the installer must mount the
                // volume itself.
                Host.Set("Win32_Volume", "2", "DriveLetter", Letter);

                // With no extra option, a free letter (D:) is assigned and kept. With -noletter
                // the volume is mounted at the temp folder and unmounted afterwards, so
                // DriveLetter stays null.
                Assert.Equal(0, Host.Run("-s -hdd -sysdiags " + Options));

                Assert.True(Host.Copied(Target + "\\SystemDiags", Scratch.SystemDiagsFiles));
                Assert.Equal(LetterAfter, Host.Get("Win32_Volume", "2", "DriveLetter"));
                // In all three cases no mount point or temp folder may remain, and the log must
                // show no Diskpart step.
                Assert.Null(Host.Get("Win32_Volume", "2", "MountPoint"));
                Assert.False(Directory.Exists(Path.Combine(Host.Folder, "\\HP_TOOLS_tempmount\\")));
                Assert.DoesNotContain("Diskpart", Host.Log);
            }
        }

        [Fact]
        public void UsbFatVolumeIsRelabelledAndGetsTheBiosUpdateFiles()
        {
            using (Scratch Host = new Scratch())
            {
                // Volume instance 1 is the stub machine's USB volume. With -hpbu only the
                // BIOSUpdate set is copied, and the BIOS Current, New and Previous folders are
                // created.
                Assert.Equal(0, Host.Run("-s -usb -hpbu"));

                Assert.Equal("1", Host.Volume("HP_TOOLS"));
                Assert.True(Host.Copied("E:\\\\MellaDor\\BIOSUpdate", Scratch.BiosUpdateFiles));
                foreach (string Folder in new[] { "Current", "New", "Previous" })
                {
                    Assert.True(Directory.Exists(Path.Combine(Host.Folder, "E:\\\\MellaDor\\BIOS\\" + Folder)));
                }
                Assert.False(Host.Copied("E:\\\\MellaDor\\SystemDiags", Scratch.SystemDiagsFiles));
            }
        }

        [Fact]
        public void EmptyUsbDiskGetsANewPartition()
        {
            using (Scratch Host = new Scratch())
            {
                // Empties USB disk 1 by zeroing its partition count and removing its partition and
                // volume instances.
                Host.Set("Win32_DiskDrive", "1", "Partitions", "0");
                Directory.Delete(Path.Combine(Host.Folder, "machine/Win32_DiskPartition/1"), true);
                Directory.Delete(Path.Combine(Host.Folder, "machine/Win32_Volume/1"), true);

                Assert.Equal(0, Host.Run("-s -usb -sysdiags -size=104857600"));

                Assert.Equal("1", Host.Get("Win32_DiskPartition", "1", "DiskIndex"));
                // DriveType 2 marks a removable volume, unlike the local disk's 3.
                Assert.Equal("2", Host.Get("Win32_Volume", Host.Volume("HP_TOOLS"), "DriveType"));
                Assert.True(Host.Copied("D:\\\\MellaDor\\SystemDiags", Scratch.SystemDiagsFiles));
            }
        }

        [Fact]
        public void NoUsbDiskEndsTheRun()
        {
            using (Scratch Host = new Scratch())
            {
                // With a non-USB interface type no USB disk remains, so the run exits 1.
                Host.Set("Win32_DiskDrive", "1", "InterfaceType", "SCSI");

                Assert.Equal(1, Host.Run("-s -usb -sysdiags"));
                Assert.Null(Host.Volume("HP_TOOLS"));
            }
        }

        // -esp puts the files on the EFI system partition of a GPT disk 0, mounted by mountvol for the copy; not with -usb
        [Theory]
        [InlineData("-hdd", "D:\\\\EFI\\IXVEVO")]
        [InlineData("-usb", "E:\\\\MellaDor")]
        public void EspInstallUsesTheEfiSystemPartition(string Options, string Target)
        {
            using (Scratch Host = new Scratch())
            {
                // Makes disk 0 GPT with an EFI system partition whose volume, instance 2, is a
                // FAT32 system volume.
                Host.Set("Win32_DiskPartition", "0", "Type", "GPT: System");
                Host.Set("Win32_Volume", "2", "DeviceID", "\\\\?\\Volume{e5b1f2a0-0000-0000-0000-100000000000}\\");
                Host.Set("Win32_Volume", "2", "FileSystem", "FAT32");
                Host.Set("Win32_Volume", "2", "DriveType", "3");
                Host.Set("Win32_Volume", "2", "SystemVolume", "TRUE");

                // With -hdd the files go under the EFI folder of the mounted partition. With -usb
                // the ESP option is set aside and the USB volume E: is used.
                Assert.Equal(0, Host.Run("-s -esp -sysdiags " + Options));

                Assert.True(Host.Copied(Target + "\\SystemDiags", Scratch.SystemDiagsFiles));
                // The letter used for the copy is removed afterwards.
                Assert.Null(Host.Get("Win32_Volume", "2", "DriveLetter"));
            }
        }
    }
}
