/*
 * Reads command-line switches into the static fields of Program, shows Form1 only for an
 * interactive run, then hands those settings to an InstallPath. Main looks for the install
 * partition, asks the user and creates it if missing, and looks again before calling
 * ExecuteInstall. The static fields are shared state, and ExitNow is read only after Form1 closes.
 * Main returns 0 once the install has run and 1 when the user declines or a partition step fails.
 */
using System;
using System.Windows.Forms;
using System.Security.Principal;

/// <summary>
/// Members after the first take implicit values 1, 2 and 3.
/// </summary>
public enum InstallMode : uint
{
    InstallMode_NoFileCopy = 0, 
    InstallMode_SystemDiags,
    InstallMode_HPBiosUpdate,
    InstallMode_SupportEnvironment
}

namespace Installer
{
    static class Program
    {
        public static bool AssignDriveLetter       = true;
        public static bool UsbInstall              = false;
        public static bool HddInstall              = false;
        public static bool SkipFileCopy            = false;
        public static bool EnableEspInstall        = false;
        public static bool ExitNow                 = false;
        public static InstallMode InstallOption    = InstallMode.InstallMode_NoFileCopy;
        /// <summary>
        /// Stays 0 when no -size switch is given.
        /// </summary>
        public static ulong PartitionSize          = 0;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            bool Silent                 = false;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Switches match exactly and case-sensitively, and unknown ones are ignored; a later
            // mode switch overrides an earlier one, so "-sysdiags -hpbu" ends as HPBiosUpdate.
            foreach (string arg in args)
            {
                if (arg.Equals("-noletter"))
                {
                    AssignDriveLetter = false;
                }
                if (arg.Equals("-s"))
                {
                    Silent = true;
                }
                if (arg.Equals("-usb"))
                {
                    UsbInstall = true;
                }
                if (arg.Equals("-hdd"))
                {
                    HddInstall = true;
                }
                if (arg.Equals("-sysdiags"))
                {
                    InstallOption = InstallMode.InstallMode_SystemDiags;
                }
                if (arg.Equals("-hpbu"))
                {
                    InstallOption = InstallMode.InstallMode_HPBiosUpdate;
                }
                if (arg.Equals("-uefisupport"))
                {
                    InstallOption = InstallMode.InstallMode_SupportEnvironment;
                }

                if (arg.Equals("-esp"))
                {
                    EnableEspInstall = true;
                }

                // The hex test must come first because "-size=0x10" also starts with "-size=";
                // both "-size=0x10" and "-size=16" give 16, and a malformed number makes Convert
                // throw.
                if (arg.StartsWith("-size=0x"))
                {
                    PartitionSize = Convert.ToUInt64(arg.Substring(8),16);
                }
                else if (arg.StartsWith("-size="))
                {
                    PartitionSize = Convert.ToUInt64(arg.Substring(6));
                }
            }

            // The form is skipped whenever -s, -hdd or -usb is present.
            if (!Silent && !HddInstall && !UsbInstall)
            {
                Application.Run(new Form1());

                if (ExitNow)
                {
                    return 1;
                }
            }
            
            InstallPath installPath = new InstallPath("HP_TOOLS", AssignDriveLetter, UsbInstall, Silent, InstallOption, PartitionSize,EnableEspInstall);

            // Look for the IXVEVO Tools partition
            if (!installPath.FindInstallPartition())
            {
                DialogResult Response;

                // The prompt key is chosen by UsbInstall alone, so a run without -usb, silent ones
                // included, gets the HDD message.
                if (UsbInstall)
                    Response = installPath.LocalizedMessageDisplay("strUSBInstall", MessageBoxButtons.YesNo);
                else
                    Response = installPath.LocalizedMessageDisplay("strHDDInstall", MessageBoxButtons.YesNo);

                if (Response == DialogResult.No)
                    return 1;

                //No, create it
                if (!installPath.CreateInstallPartition())
                    return 1;

                // This is the second look for the partition.
                // If it is not found then return 1
                if (!installPath.FindInstallPartition())
                    return 1;
            }

            // If we get here, A valid partition has been found
            installPath.ExecuteInstall();

            // ExecuteInstall's outcome does not change this exit code.
            return 0;
        }
    }
}
