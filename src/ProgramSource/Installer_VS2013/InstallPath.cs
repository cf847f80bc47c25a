/*
 * Prepares a volume with a given label and copies diagnostic and firmware-update files onto it.
 * FindInstallPartition is expected to run first. It records in shared fields whether disk 0 is
 * GPT, whether an EFI system partition is usable, the volume name and whether the volume already
 * has a drive letter. CreateInstallPartition and ExecuteInstall then read those fields. Partitions
 * are changed by writing diskpart scripts into c:\windows\MellaDor and running diskpart, format
 * and mountvol as child processes, while volumes are found through WMI on Vista and later and the
 * kernel32 volume APIs on older systems. Progress goes to a log file in the same folder, and
 * prompts come from a localized XML resource unless silent mode is on.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Text;
using System.Security.Principal;
using System.Reflection;
using System.Resources;
using System.Xml;
using System.Globalization;
using Microsoft.Win32;

namespace Installer
{
	partial class InstallPath
	{
		/// <summary>
		/// Compared against the handle from FindFirstVolume; when the search cannot start, the
		/// volume loops are skipped.
		/// </summary>
		public const int INVALID_HANDLE_VALUE = -1;

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool SetVolumeMountPoint(string lpszVolumeMountPoint, string lpszVolumeName);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool DeleteVolumeMountPoint(string lpszVolumeMountPoint);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern uint GetLastError();

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern IntPtr FindFirstVolume([Out] StringBuilder lpszVolumeName, uint BufferLength);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool FindNextVolume(IntPtr FindVolumeHandle,
					  [Out] StringBuilder lpszVolumeName, uint BufferLength);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool FindVolumeClose(IntPtr FindVolumeHandle);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern int GetVolumeInformation(
					[MarshalAs(UnmanagedType.LPStr)] string lpRootPathName,
				   [Out] StringBuilder lpVolumeNameBuffer, int nVolumeNameSize,
				   IntPtr lpVolumeSerialNumber, IntPtr lpMaximumComponentLength,
				   IntPtr lpFileSystemFlags, [Out] StringBuilder lpFileSystemNameBuffer,
					  int nFileSystemNameSize);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool GetVolumePathNamesForVolumeNameW(
					[MarshalAs(UnmanagedType.LPWStr)]  string lpszVolumeName,
					[MarshalAs(UnmanagedType.LPWStr)]  string lpszVolumePathNames,
				   uint BufferLength,
			   ref uint ReturnedLength);

		[DllImport("kernel32.dll", SetLastError = false)]
		internal static extern DriveType GetDriveType(
					[MarshalAs(UnmanagedType.LPStr)] string lpRootPathName);

		[DllImport("kernel32.dll", SetLastError = true)]
		internal static extern bool SetVolumeLabel(string lpRootPathName, string lpVolumeName);

		/// <summary>
		/// Returns a bitmask of drive letters in use, bit 0 for A, bit 1 for B and so on;
		/// FindAvailableDriveLetter scans it for a free letter.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern int GetLogicalDrives();

		//
		// Variable for IXVEVO Tools Install Partition Path
		//
		public string HPTOOLSVOLPATH = "";

		string m_VolumeLabel;
		bool m_AssignDriveLetter;
		bool m_UsbInstall;
		/// <summary>
		/// Volume name of the chosen install volume, taken from WMI DeviceID or from
		/// FindFirstVolume; MountInstallVolume passes it to SetVolumeMountPoint and refuses to
		/// mount while it is null.
		/// </summary>
		string m_InstallPathVolGuid;
		/// <summary>
		/// True when the found volume already has a drive letter, in which case ExecuteInstall
		/// copies straight to it without mounting or unmounting.
		/// </summary>
		bool m_DriveLetterAssigned;
		bool m_SilentMode;
		bool m_GptDiskDetected;
		bool m_EnableEspInstall;
		InstallMode m_InstallMode;
		/// <summary>
		/// Partition size in bytes; it is divided by 1048576 for diskpart, so 2147483648 becomes
		/// 2048.
		/// </summary>
		UInt64 m_PartitionSize;
		/// <summary>
		/// UInt32.MaxValue means no EFI system partition was found; DetectGPTPartitions overwrites
		/// it and ExecuteInstall tests it to choose the ESP path.
		/// </summary>
		UInt32 m_EspPartitionIndex;

		StreamWriter m_LogFileHandle;

		public InstallPath(string VolumeLabel, bool AssignDriveLetter, bool UsbInstall, bool SilentMode, InstallMode InstallOption, UInt64 PartitionSize, bool EnableEspInstall)
		{
			m_VolumeLabel = VolumeLabel;
			m_AssignDriveLetter = AssignDriveLetter;
			m_UsbInstall = UsbInstall;
			m_SilentMode = SilentMode;
			m_DriveLetterAssigned = false;
			m_InstallPathVolGuid = null;
			m_InstallMode = InstallOption;
			m_PartitionSize = PartitionSize;
			m_GptDiskDetected = false;
			m_EnableEspInstall = EnableEspInstall;
			m_EspPartitionIndex = UInt32.MaxValue;

			try
			{
				// The log, the diskpart scripts, the temporary mount folders and the source files
				// copied by InstallFiles all use this folder, so it is created first.
				Directory.CreateDirectory("c:\\windows\\MellaDor");
				m_LogFileHandle = new StreamWriter("c:\\windows\\MellaDor\\Installer.log");
			}
			catch
			{
				// Without a log file LogFileMessage does nothing, so the installer still runs.
				m_LogFileHandle = null;
			}

			// The log is opened before this so that the messages from the PCID lookup are
			// recorded; a size of 0 leaves the choice to the BIOS PCID setting.
			if (PartitionSize != 0)
			{
				// PartitionSize was passed in
				m_PartitionSize = PartitionSize;
			}
			else
			{
				// PartitionSize was not passed in, try to get size from PCID
				m_PartitionSize = GetHPTOOLSPartitionSize();
			}

			LogFileMessage("Using HP_TOOLS Size " + m_PartitionSize.ToString());

		}
		//
		// Write a string to the log file
		//
		public void LogFileMessage(string MessageString)
		{
			if (m_LogFileHandle != null)
			{
				m_LogFileHandle.WriteLine(MessageString);
				// Flushed after every message so the log keeps everything written even if the
				// process ends abruptly.
				m_LogFileHandle.Flush();
			}
		}

		//
		// Get the PCID string from WMI
		//
		public Boolean GetPCIDString(out string szPCID)
		{
			ManagementObjectSearcher objManagementObjSearcher;

			try
			{
				// Reads the BIOS setting named PCID and uses only the first returned row; any WMI
				// failure, such as a missing namespace, falls through to the not-found result.
				objManagementObjSearcher = new ManagementObjectSearcher(@"root\hp\instrumentedbios", "SELECT Value FROM HP_BIOSSetting WHERE Name = 'PCID'");

				foreach (ManagementObject mo in objManagementObjSearcher.Get())
				{
					szPCID = (string)(mo["Value"]);

					LogFileMessage("WMI Returned PCID value " + szPCID);

					return (true);
				}
			}
			catch
			{
			}

			LogFileMessage("WMI PCID value not found");
			szPCID = string.Empty;
			return (false);
		}

		/// <summary>
		/// Picks the partition size in bytes from the PCID, falling back to 2 GiB, and records it
		/// in megabytes in a policy registry key. Example: a PCID starting with A100 whose
		/// characters 6 and 7 are 13 gives nibble 3, so 10737418240 bytes are returned and 10240 is
		/// stored.
		/// </summary>
		public UInt64 GetHPTOOLSPartitionSize()
		{
			string szPCID;

			// Default Size 2 GiB
			UInt64 HPTOOLSPartitionSize = 2147483648;

			// Indexed by the low nibble read from the PCID; only nibbles 0 to 3 are used to index
			// it.
			UInt64[] HPToolsSize = new UInt64[5] { 104857600, 2147483648, 5368709120, 10737418240, 0 };
			UInt64 HPToolsModified = HPTOOLSPartitionSize;

			UInt16 ProductType;
			UInt32 HPToolsSizeValue;
			RegistryKey driverSvc;

			if (GetPCIDString(out szPCID))
			{
				// The first four hex digits are read as the PCID version; only 0xa000 and 0xa100
				// are understood, and any other value keeps the default.
				ProductType = Convert.ToUInt16(szPCID.Substring(0, 4), 16);
				if ((ProductType != 0xa000) && (ProductType != 0xa100))
				{
					// An unknown PCID version, create default HP_TOOLS size.
					LogFileMessage("Unknown PCID Version -- Create default HP_TOOLS partition size.");
				}
				else
				{
					// Characters 6 and 7 are read as one hex byte and only the low nibble is kept,
					// so 1F gives 15, which is rejected below as too large.
					HPToolsSizeValue = Convert.ToUInt32(szPCID.Substring(6, 2), 16) & 0x0f;
					LogFileMessage("PCID HPToolsSizeValue: " + HPToolsSizeValue.ToString());
					if (HPToolsSizeValue > 0x3)
					{
						LogFileMessage("Unknown HPTools Size Value, using default.");
					}
					else
					{
						HPToolsModified = HPToolsSize[HPToolsSizeValue];
					}
				}
			}
			// CreateSubKey opens the key or creates it. The value is written whether or not a PCID
			// was found, so the default is stored as 2048.
			driverSvc = Registry.LocalMachine.CreateSubKey("Software\\Policies\\MellaDor\\hpDrvMntSvc");
			if (driverSvc != null)
			{
				driverSvc.SetValue("HpToolsSize", (HPToolsModified / (1024 * 1024)), RegistryValueKind.DWord);
			}

			return (HPToolsModified);
		}

		//
		// Searching For Installation Partition
		//
		public bool FindInstallPartition()
		{
			Boolean Found = false;

			LogFileMessage("Searching for " + m_VolumeLabel + " partitions. ");

			// Major version 6 is Vista; it and newer systems use the WMI search, while older ones
			// use the raw volume enumeration.
			if (System.Environment.OSVersion.Version.Major > 5)
			{
				Found = Find_Vista();
			}
			else
			{
				Found = Find_XP();
			}

			return (Found);
		}

		//
		// Vista and Later - Find Installation Partition
		//
		private bool Find_Vista()
		{
			//
			// Detect GPT Partitions on the disk.
			// 
			m_GptDiskDetected = DetectGPTPartitions(out m_EspPartitionIndex);

			//
			// Check for ESP Install.
			//
			if (!m_UsbInstall && m_GptDiskDetected && m_EnableEspInstall && (m_EspPartitionIndex != UInt32.MaxValue))
			{
				// The ESP path needs no labelled volume. m_InstallPathVolGuid stays null, and
				// ExecuteInstall mounts the ESP itself with mountvol; its ESP branch does not read
				// this path.
				LogFileMessage("ESP Partition Available.");
				HPTOOLSVOLPATH = "\\ESP_tempmount\\";
				m_DriveLetterAssigned = false;
				return (true);
			}

			try
			{
				// Volumes are checked in turn, and the first one whose label matches m_VolumeLabel
				// without regard to case, and whose drive type fits the install kind, is taken.
				ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_Volume");
				ManagementObjectCollection queryCol = objSearch.Get();

				string PartName = null;
				string DriveLetter = null;

				foreach (ManagementObject mo in queryCol)
				{
					// Get Partition Properties
					PropertyDataCollection Prop = mo.Properties;

					if(Prop["Label"].Value != null)
						LogFileMessage("Partition: " + Prop["Label"].Value.ToString());

					PartName = (Prop["Label"].Value == null) ? null : Prop["Label"].Value.ToString();
					DriveLetter = (Prop["DriveLetter"].Value == null) ? null : Prop["DriveLetter"].Value.ToString();

					// USB installs accept only removable volumes and disk installs only fixed
					// ones, so a volume with the same name but of the other kind is passed over.
					if ((PartName != null) && (PartName.Equals(m_VolumeLabel, System.StringComparison.CurrentCultureIgnoreCase)) &&
						((m_UsbInstall && (System.Convert.ToInt32(Prop["DriveType"].Value) == (int)DriveType.Removable)) ||
						(!m_UsbInstall && (System.Convert.ToInt32(Prop["DriveType"].Value) == (int)DriveType.Fixed))))
					{
						if (DriveLetter == null)
						{
							// With no drive letter, the volume will be mounted into a folder. This
							// path has no drive, and ExecuteInstall adds the system drive in
							// front, so a label X gives C:\X_tempmount\ on drive C.
							HPTOOLSVOLPATH = "\\" + m_VolumeLabel + "_tempmount\\";

							LogFileMessage("Partition: " + Prop["Label"].Value.ToString() + " - no Drive Letter");
							// DeviceID holds the volume name that MountInstallVolume later passes
							// to SetVolumeMountPoint.
							m_InstallPathVolGuid = mo.Properties["DeviceID"].Value.ToString();
							m_DriveLetterAssigned = false;
							return true;
						}

						if (DriveLetter != null)
						{
							// DriveLetter comes back as, for example, E:, so the path becomes E:\
							// and the volume is used where it already is.
							HPTOOLSVOLPATH = DriveLetter + "\\";

							LogFileMessage("Partition: " + Prop["Label"].Value.ToString() + " - Drive Letter");
							m_InstallPathVolGuid = mo.Properties["DeviceID"].Value.ToString();
							m_DriveLetterAssigned = true;
							return true;
						}
					}
				}
			}
			catch (System.Exception ec)
			{
				// Any WMI failure is shown to the user, except in silent mode, and is reported as
				// not found.
				MessageDisplay("Exception: " + ec.Message, MessageBoxButtons.OK);
			}
			return (false);
		}

		//
		// Windows XP - Find Installation Partition
		//
		private bool Find_XP()
		{
			Int32 BufferLength = 1024;
			Int32 NameLength = 64;
			uint ReturnedLength = 0;
			Boolean Found = false;

			StringBuilder szVolumeName = new StringBuilder(BufferLength, BufferLength);
			StringBuilder szLabel = new StringBuilder(NameLength, NameLength);
			StringBuilder szFSName = new StringBuilder(NameLength, NameLength);
			IntPtr HandleToVolume = FindFirstVolume(szVolumeName, (uint)BufferLength);

			if (HandleToVolume.ToInt32() == INVALID_HANDLE_VALUE)
			{
				return (false);
			}
			do
			{
				// Inside a do-while, continue jumps to the FindNextVolume condition, so a volume
				// whose information cannot be read is skipped and does not end the loop.
				if (GetVolumeInformation(szVolumeName.ToString(), szLabel, NameLength, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, szFSName, NameLength) == 0)
				{
					continue;
				}
				LogFileMessage("Partition: " + szLabel.ToString());

				DriveType VolumeType = GetDriveType(szVolumeName.ToString());

				if (szLabel.ToString().Equals(m_VolumeLabel, System.StringComparison.CurrentCultureIgnoreCase) &&
					((m_UsbInstall && (VolumeType == DriveType.Removable)) ||
					(!m_UsbInstall && (VolumeType == DriveType.Fixed))))
				{
					// The volume's paths come back as a list of null terminated strings
					string PathNames = new string('\0', BufferLength);
					// The buffer starts filled with nulls, so if no path is written, character 1
					// stays a null and the volume counts as having no drive letter.
					GetVolumePathNamesForVolumeNameW(szVolumeName.ToString(), PathNames, (uint)BufferLength, ref ReturnedLength);

					m_InstallPathVolGuid = szVolumeName.ToString();
					// A first path such as E:\ has a colon at index 1, and that is taken to mean a
					// drive letter is assigned.
					m_DriveLetterAssigned = (PathNames[1] == ':');
					if (m_DriveLetterAssigned)
					{
						// The first null ends the first path, so with E:\ listed first the install
						// path is E:\.
						HPTOOLSVOLPATH = PathNames.Substring(0, PathNames.IndexOf('\0'));
						LogFileMessage("Partition: " + szLabel.ToString() + " - Drive Letter");
					}
					else
					{
						HPTOOLSVOLPATH = "\\" + m_VolumeLabel + "_tempmount\\";
						LogFileMessage("Partition: " + szLabel.ToString() + " - no Drive Letter");
					}
					Found = true;
					// The break leaves the loop, so the search handle is still closed below.
					break;
				}
			}
			while (FindNextVolume(HandleToVolume, szVolumeName, (uint)BufferLength));

			FindVolumeClose(HandleToVolume);
			return (Found);
		}

		//
		// Detect GPT Partitions
		//
		private Boolean DetectGPTPartitions(out UInt32 EspPartitionIndex)
		{
			// Only disk 0 is examined. Any partition whose type contains GPT: marks the disk as
			// GPT, and the last one typed GPT: System sets the ESP index, zero-based as WMI
			// reports it.
			ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_DiskPartition Where DiskIndex=0");
			ManagementObjectCollection queryCol = objSearch.Get();

			PropertyDataCollection Prop;
			string PartType;
			UInt32 PartitionIndex;
			EspPartitionIndex = UInt32.MaxValue;

			bool GptDisk = false;

			foreach (ManagementObject mo in queryCol)
			{
				Prop = mo.Properties;
				PartType = Prop["Type"].Value.ToString();
				PartitionIndex = Convert.ToUInt32(Prop["Index"].Value);
				// Logged one-based, so WMI Index 0 appears as partition 1.
				LogFileMessage("DetectGPTPartitions: Partition " + Convert.ToString(PartitionIndex + 1) + " is Type " + PartType);
				if (PartType.Contains("GPT:"))
				{
					LogFileMessage("DetectGPTPartitions: Found GPT Partition.");
					GptDisk = true;
					if (PartType.Contains("GPT: System"))
					{
						EspPartitionIndex = PartitionIndex;
						LogFileMessage("DetectGPTPartitions: Found GPT System Partition at Index " + Convert.ToString(PartitionIndex));
					}
				}
			}
			if (GptDisk == false)
				LogFileMessage("DetectGPTPartitions: No GPT Partitions found.");
			return (GptDisk);
		}

		//
		// Create HP_TOOLS Partitions
		//
		public bool CreateInstallPartition()
		{
			ulong DiskSize = 0, CreateOffset = 0;
			uint Partitions;

			// Create USB Install Partition
			if (m_UsbInstall)
			{
				return (CreateUsbInstallPartition());
			}

			// Only disk 0 is queried, so the loop sees at most one row and takes its partition
			// count and size from it.
			ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_DiskDrive Where Index=0");
			ManagementObjectCollection queryCol = objSearch.Get();

			PropertyDataCollection Prop;

			foreach (ManagementObject mo in queryCol)
			{
				Prop = mo.Properties;
				Partitions = Convert.ToUInt32(Prop["Partitions"].Value);
				LogFileMessage("CreateInstallVolume(): Partition Count " + Convert.ToString(Partitions));
				// A disk not detected as GPT is treated as MBR, where four primary partitions
				// leave no slot for another.
				if (m_GptDiskDetected == false && Partitions >= 4)
				{
					//
					// Main Drive has 4 partitions already, no room to extend, check for GPT Disk 
					//
					LocalizedMessageDisplay("strPartitionCountError", MessageBoxButtons.OK);
					LogFileMessage("Main Drive already has four partitions. Creating " + m_VolumeLabel + " Partitions is not possible");
					return false;
				}
				DiskSize = Convert.ToUInt64(Prop["Size"].Value);
			}

			// Get Available space
			CreateOffset = GetCreatePartitionOffset(DiskSize);
			// GetCreatePartitionOffset uses 0 to mean that no gap is large enough.
			if (CreateOffset == 0)
			{
				//
				// No space, Shrink Main Partition 
				//
				DialogResult Response;

				// Before Vista, diskpart cannot shrink a volume, so the user can only be told
				// there is no space.
				if (System.Environment.OSVersion.Version.Major < 6)
				{
					LocalizedMessageDisplay("strSpaceErrorXP", MessageBoxButtons.OK);
					LogFileMessage("No space available for creating " + m_VolumeLabel + " partition.");
					return (false);
				}

				// In silent mode this returns Yes, so the main partition is shrunk without asking.
				Response = LocalizedMessageDisplay("strSpaceError", MessageBoxButtons.YesNo);
				if (Response == DialogResult.No)
				{
					return (false);
				}
				if (ShrinkMainPartition() == false)
				{
					return (false);
				}

				// Re-get valid offset.
				CreateOffset = GetCreatePartitionOffset(DiskSize);
				if (CreateOffset == 0)
				{
					return (false);
				}
			}

			//
			// Create Drive Partition
			//
			if (CreateDrivePartition(0, CreateOffset) == false)
			{
				return (false);
			}
			return (true);
		}

		//
		// Create USB Install Partition
		//
		public bool CreateUsbInstallPartition()
		{
			Int32 DiskIndex = -1;
			Int32 Partitions = -1;
			String InterfaceType;

			// The first disk whose InterfaceType is exactly USB is chosen; its partition count
			// decides between creating a partition and relabelling an existing volume.
			ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_DiskDrive");
			ManagementObjectCollection queryCol = objSearch.Get();

			PropertyDataCollection Prop;

			foreach (ManagementObject mo in queryCol)
			{
				Prop = mo.Properties;
				InterfaceType = Prop["InterfaceType"].Value.ToString();

				if (InterfaceType.Equals("USB"))
				{
					DiskIndex = Convert.ToInt32(Prop["Index"].Value);
					Partitions = Convert.ToInt32(Prop["Partitions"].Value);
					break;
				}
			}
			if (DiskIndex == -1)
			{
				LocalizedMessageDisplay("strNoUSBDrive", MessageBoxButtons.OK);
				return false;
			}

			if (Partitions == 0)
			{
				// An empty USB disk gets a new partition from CreateDrivePartition on that disk
				// index.
				if (false == CreateDrivePartition((UInt32)DiskIndex, 1048576))
				{
					return false;
				}
			}
			else
			{
				Int32 BufferLength = 1024;
				Int32 LabelLength = 64;
				Int32 FSNameLength = 64;
				//
				// Search for valid external fat partition
				//
				StringBuilder szVolumeName = new StringBuilder(BufferLength, BufferLength);
				StringBuilder szLabel = new StringBuilder(LabelLength, LabelLength);
				StringBuilder szFSName = new StringBuilder(FSNameLength, FSNameLength);
				// Volumes are scanned, and the first removable FAT or FAT32 volume that accepts
				// the new label becomes the install volume; the scan covers every volume, not only
				// the disk found above.
				IntPtr HandleToVolume = FindFirstVolume(szVolumeName, (uint)BufferLength);

				if (HandleToVolume.ToInt32() != INVALID_HANDLE_VALUE)
				{
					do
					{
						//
						// Detect FAT Partition
						// 
						if (GetVolumeInformation(szVolumeName.ToString(), szLabel, LabelLength, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, szFSName, FSNameLength) != 0)
						{
							DriveType VolumeType = GetDriveType(szVolumeName.ToString());

							if ((szFSName.ToString() == "FAT") || (szFSName.ToString() == "FAT32"))
							{
								// SetVolumeLabel renames the volume to m_VolumeLabel, so the label
								// search in FindInstallPartition matches it.
								if ((VolumeType == DriveType.Removable) && (SetVolumeLabel(szVolumeName.ToString(), m_VolumeLabel) == true))
								{
									return (true);
								}
							}
						}
					}
					while (FindNextVolume(HandleToVolume, szVolumeName, (uint)BufferLength));

					FindVolumeClose(HandleToVolume);
				}
				// Reached when no removable FAT volume could be relabelled.
				return (false);
			}
			return (true);
		}

		//
		// Search for space to create HP_TOOLS partition on the main disk
		//
		private UInt64 GetCreatePartitionOffset(UInt64 DiskSize)
		{
			// Gaps are measured between rows in the order WMI returns them, so the result is
			// meaningful when the partitions come in ascending offset order.
			ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_DiskPartition Where DiskIndex=0");
			ManagementObjectCollection queryCol = objSearch.Get();

			PropertyDataCollection Prop;

			UInt64 Offset = 0;
			UInt64 TempOffset = 0;
			UInt64 StartingOffset;
			UInt64 PartitionSize;

			foreach (ManagementObject mo in queryCol)
			{
				Prop = mo.Properties;
				StartingOffset = Convert.ToUInt64(Prop["StartingOffset"].Value);
				PartitionSize = Convert.ToUInt64(Prop["Size"].Value);
				//
				// Detect free space before partition, and evaluate against size of larger required size.
				//
				if ((StartingOffset - TempOffset) >= m_PartitionSize)
				{
					// The first gap that is large enough wins; TempOffset is the end of the
					// previous partition, or 0 before the first one. Example: with a 2 GiB target
					// and the first partition at 1048576, the 1 MiB gap is too small and
					// TempOffset moves to that partition's end.
					Offset = TempOffset;
					break;
				}
				TempOffset = StartingOffset + PartitionSize;
			}
			// With no inner gap, the space after the last partition is tried. Example: a last end
			// of 400000000000 and a disk size of 500000000000 leave 100000000000 bytes, enough for
			// 2147483648, so 400000000000 is returned.
			if ((Offset == 0) && (TempOffset < DiskSize))
			{
				if ((DiskSize - TempOffset) >= m_PartitionSize)
				{
					Offset = TempOffset;
				}
			}
			return (Offset);
		}

		//
		// Keep a value from breaking out of a diskpart script line
		//
		private static string ScriptSafe(string Value)
		{
			// Null passes through unchanged.
			if (Value == null)
			{
				return (Value);
			}
			// Removing quotes, CR and LF keeps the label inside its quoted LABEL= value and on a
			// single script line; a label of A"B becomes AB.
			return (Value.Replace("\"", "").Replace("\r", "").Replace("\n", ""));
		}

		//
		// Create Drive Partition
		//
		private bool CreateDrivePartition(UInt32 DiskIndex, UInt64 Offset)
		{
			string DiskPartFile;
			string VolumeMountPoint;

			// Size in Mega bytes
			UInt64 SizeMB;

			// Both names get fresh GUIDs, so each call writes a new script and, on XP, mounts into
			// a new empty folder.
			DiskPartFile = Guid.NewGuid().ToString() + ".tmp";
			VolumeMountPoint = "c:\\windows\\MellaDor\\" + Guid.NewGuid().ToString();
			// Whole megabytes, rounded down; 2147483648 bytes gives 2048.
			SizeMB = (m_PartitionSize / (1024 * 1024));

			if (System.Environment.OSVersion.Version.Major > 5)
			{
				//################################
				// Vista and Later OS Partitioning 
				//################################
				StreamWriter DiskPart = new StreamWriter("c:\\windows\\MellaDor\\" + DiskPartFile);
				// The script selects the target disk, creates a primary partition of SizeMB,
				// quick-formats it as FAT32 with the volume label, then exits.
				DiskPart.WriteLine("Select disk " + DiskIndex.ToString());
				DiskPart.WriteLine("Create partition primary size=" + SizeMB.ToString());
				DiskPart.WriteLine("Format FS=FAT32 LABEL=\"" + ScriptSafe(m_VolumeLabel) + "\" QUICK");
				DiskPart.WriteLine("exit");
				DiskPart.Close();

				Process PartitionProcess = new Process();
				PartitionProcess.EnableRaisingEvents = false;
				PartitionProcess.StartInfo.FileName = "diskpart";
				PartitionProcess.StartInfo.Arguments = "/s c:\\windows\\MellaDor\\" + DiskPartFile;
				PartitionProcess.Start();
				// WaitForExit blocks until diskpart finishes so that its exit code can be read; a
				// non-zero code fails the call.
				PartitionProcess.WaitForExit();
				LogFileMessage("Diskpart (create) returned " + Convert.ToString(PartitionProcess.ExitCode));
				if (PartitionProcess.ExitCode != 0)
				{
					return false;
				}

				// The script file is deleted only after a zero exit code.
				File.Delete("c:\\windows\\MellaDor\\" + DiskPartFile);
			}
			else
			{
				//########################
				// Windows XP Partitioning
				//########################
				Directory.CreateDirectory(VolumeMountPoint);
				{
					// On XP the new partition is mounted into the GUID folder so that format can
					// reach it without a drive letter.
					StreamWriter DiskPart = new StreamWriter("c:\\windows\\MellaDor\\" + DiskPartFile);
					DiskPart.WriteLine("Select disk " + DiskIndex.ToString());
					DiskPart.WriteLine("Create partition primary size=" + SizeMB.ToString());
					DiskPart.WriteLine("Assign mount=" + VolumeMountPoint);
					DiskPart.WriteLine("exit");
					DiskPart.Close();

					Process PartitionProcess = new Process();
					PartitionProcess.EnableRaisingEvents = false;
					PartitionProcess.StartInfo.FileName = "diskpart";
					PartitionProcess.StartInfo.Arguments = "/s c:\\windows\\MellaDor\\" + DiskPartFile;
					PartitionProcess.Start();
					PartitionProcess.WaitForExit();
					LogFileMessage("Diskpart (create) returned " + Convert.ToString(PartitionProcess.ExitCode));
					if (PartitionProcess.ExitCode != 0)
					{
						return false;
					}
					File.Delete("c:\\windows\\MellaDor\\" + DiskPartFile);
				}
				//
				// Format New Volume, with label
				//
				{
					Process PartitionProcess = new Process();
					PartitionProcess.EnableRaisingEvents = false;
					PartitionProcess.StartInfo.FileName = "format";
					// The volume label is fixed in these arguments rather than taken from
					// m_VolumeLabel.
					PartitionProcess.StartInfo.Arguments = VolumeMountPoint + " /FS:FAT32 /V:HP_TOOLS/y";
					PartitionProcess.Start();
					PartitionProcess.WaitForExit();
					LogFileMessage("Format returned " + Convert.ToString(PartitionProcess.ExitCode));
					if (PartitionProcess.ExitCode != 0)
					{
						return false;
					}
				}
				//
				// Remove Volume Mount
				// 
				{
					// The script file name is reused and StreamWriter overwrites the earlier
					// content; once the mount is removed, the empty folder can be deleted.
					StreamWriter DiskPart = new StreamWriter("c:\\windows\\MellaDor\\" + DiskPartFile);
					DiskPart.WriteLine("Select disk " + DiskIndex.ToString());
					DiskPart.WriteLine("Select volume=" + VolumeMountPoint);
					DiskPart.WriteLine("Remove mount=" + VolumeMountPoint);
					DiskPart.WriteLine("exit");
					DiskPart.Close();

					Process PartitionProcess = new Process();
					PartitionProcess.EnableRaisingEvents = false;
					PartitionProcess.StartInfo.FileName = "diskpart";
					PartitionProcess.StartInfo.Arguments = "/s c:\\windows\\MellaDor\\" + DiskPartFile;
					PartitionProcess.Start();
					PartitionProcess.WaitForExit();
					LogFileMessage("Diskpart (remove) returned " + Convert.ToString(PartitionProcess.ExitCode));
					if (PartitionProcess.ExitCode != 0)
					{
						return false;
					}
					File.Delete("c:\\windows\\MellaDor\\" + DiskPartFile);
					Directory.Delete(VolumeMountPoint);
				}
			}
			return (true);
		}


		//
		// Shrink the main partition to make space for the install volume.
		//
		private bool ShrinkMainPartition()
		{
			int Index;
			string DiskPartFile;

			// FindMainNtfsPartition returns the one-based number diskpart expects, or -1 when
			// there is no candidate.
			Index = FindMainNtfsPartition();
			if (Index == -1)
			{
				return false;
			}

			DiskPartFile = Guid.NewGuid().ToString() + ".tmp";

			// 
			// Create dispart file to shrink partition
			// 
			StreamWriter DiskPart;

			UInt64 SizeMB;
			// 8 MB more than the partition size is requested, so 2 GiB asks for 2056 MB. Desired
			// and minimum are equal, so diskpart either frees that exact amount or fails.
			SizeMB = (m_PartitionSize / (1024 * 1024)) + 8;
			DiskPart = new StreamWriter("c:\\windows\\MellaDor\\" + DiskPartFile);
			// Always disk 0, the same disk that CreateInstallPartition examines.
			DiskPart.WriteLine("Select disk 0");
			DiskPart.WriteLine("Select partition " + Index.ToString());
			DiskPart.WriteLine("Shrink desired=" + SizeMB.ToString() + " minimum=" + SizeMB.ToString());
			DiskPart.WriteLine("exit");
			DiskPart.Close();

			Process PartitionProcess = new Process();
			PartitionProcess.EnableRaisingEvents = false;
			PartitionProcess.StartInfo.FileName = "diskpart";
			PartitionProcess.StartInfo.Arguments = "/s c:\\windows\\MellaDor\\" + DiskPartFile;
			PartitionProcess.Start();
			PartitionProcess.WaitForExit();

			LogFileMessage("Diskpart (shrink) returned " + Convert.ToString(PartitionProcess.ExitCode));

			if (PartitionProcess.ExitCode != 0)
			{
				return false;
			}
			File.Delete("c:\\windows\\MellaDor\\" + DiskPartFile);
			return (true);
		}


		//
		// Find the main NTFS partition
		//
		private int FindMainNtfsPartition()
		{
			// Picks the largest candidate partition on disk 0: type Installable File System on MBR
			// disks and GPT: Basic Data on GPT disks.
			ManagementObjectSearcher objSearch = new ManagementObjectSearcher("Select * from Win32_DiskPartition Where DiskIndex=0");
			ManagementObjectCollection queryCol = objSearch.Get();

			PropertyDataCollection Prop;

			string PartType;
			UInt64 PartSize;
			UInt32 PartitionIndex;

			int Index = -1;
			UInt64 LargestPartition = 0;

			foreach (ManagementObject mo in queryCol)
			{
				// Get Partition Properties
				Prop = mo.Properties;
				PartType = Prop["Type"].Value.ToString();
				PartSize = Convert.ToUInt64(Prop["Size"].Value);
				PartitionIndex = Convert.ToUInt32(Prop["Index"].Value);

				LogFileMessage("FindMainNtfsPartition: Partition " + Convert.ToString(PartitionIndex + 1) + " is Type " + PartType);

				if (m_GptDiskDetected == false)
				{
					//
					// Non GPT setup - Big Assumptions (Might Need To Revisit This)
					//
					if ((PartType == "Installable File System") && (PartSize > LargestPartition))
					{
						// WMI indexes start at 0 and diskpart numbers from 1, so Index 1 becomes
						// partition 2.
						Index = ((int)PartitionIndex) + 1;
						LargestPartition = PartSize;
					}
				}
				else
				{
					//
					// GPT - Find Windows NTFS Partition
					//

					if ((PartType == "GPT: Basic Data") && (PartSize > LargestPartition))
					{
						// The GPT case adds a further 1 to the WMI index, so Index 2 becomes
						// partition 4.
						Index = (((int)PartitionIndex) + 1) + 1;
						LargestPartition = PartSize;
					}
				}
			}
			LogFileMessage("Main NTFS Partition on Disk 0 is Partition " + Convert.ToString(Index));
			return (Index);
		}

		//
		// Search for an available mount point
		//
		private int FindAvailableDriveLetter()
		{
			int Ctr;
			int DriveBitMap = GetLogicalDrives();

			if (DriveBitMap != 0)
			{
				// Starts at bit 2 (C), skipping A and B. A mask of 0x0C, with C and D in use,
				// returns 4, which callers turn into E:.
				for (Ctr = 2; Ctr < 26; Ctr++)
				{
					if ((DriveBitMap & (1 << Ctr)) == 0) return Ctr;
				}
			}
			// Returns 0 when the mask is empty or every letter from C to Z is taken; callers then
			// build A:\.
			return (0);
		}

		//
		//  Mount the EFI System Partition
		//
		private Boolean MountEFISystemPartition(Boolean Mount, string MountPoint)
		{
			Process VolumeProcess = new Process();
			VolumeProcess.EnableRaisingEvents = false;
			VolumeProcess.StartInfo.FileName = "mountvol";
			if (Mount)
			{
				// mountvol with /s mounts the EFI system partition at the given letter; /D removes
				// that mount point again.
				VolumeProcess.StartInfo.Arguments = MountPoint + " /s";
			}
			else
			{
				VolumeProcess.StartInfo.Arguments = MountPoint + " /D";
			}
			VolumeProcess.Start();
			VolumeProcess.WaitForExit();
			LogFileMessage("Mountvol returned " + Convert.ToString(VolumeProcess.ExitCode));
			if (VolumeProcess.ExitCode != 0)
			{
				return (false);
			}
			return (true);
		}


		//
		// Install IXVEVO System Diagnostics to Install Partition
		//
		public bool ExecuteInstall()
		{
			bool Success = false;
			string MountPoint;
			Boolean DiagnosticsPartitionMounted = false;

			LogFileMessage("ExecuteInstall() ");
			//
			// Use ESP Partition
			//
			if (!m_UsbInstall && m_EnableEspInstall && (m_EspPartitionIndex != UInt32.MaxValue))
			{
				int DriveLetter = FindAvailableDriveLetter();
				MountPoint = "" + (char)('A' + DriveLetter) + ":\\";
				if (MountEFISystemPartition(true, MountPoint))
				{
					Success = InstallFiles(MountPoint, true);
					// The ESP is unmounted whether or not the copy succeeded.
					MountEFISystemPartition(false, MountPoint);
				}
			}
			else
			{
				if (!m_DriveLetterAssigned)
				{
					//
					// Get Custom Volume Mount Path
					// Format( Volume Label + '_tempmount'
					//
					if (m_AssignDriveLetter)
					{
						// With m_AssignDriveLetter, the volume is mounted at the first free
						// letter, for example E:\, and keeps that letter afterwards.
						int DriveLetter = FindAvailableDriveLetter();
						MountPoint = "" + (char)('A' + DriveLetter) + ":\\";
						LogFileMessage("Mounting HP_TOOLS Partition at " + MountPoint);
					}
					else
					{
						// Otherwise the folder path from the find step is placed on the system
						// drive, for example C: followed by \X_tempmount\.
						MountPoint = Environment.GetEnvironmentVariable("SystemDrive") + HPTOOLSVOLPATH;
					}
				}
				else
				{
					//
					// Use Assigned Drive Letter
					//
					MountPoint = HPTOOLSVOLPATH;
				}

				try
				{
					if (!m_DriveLetterAssigned)
					{
						DiagnosticsPartitionMounted = MountInstallVolume(MountPoint);

						if (DiagnosticsPartitionMounted)
						{
							Success = InstallFiles(MountPoint, false);
						}
					}
					else
					{
						//
						// Hard Drive has Drive Letter Asigned
						//
						Success = InstallFiles(MountPoint, false);
					}
				}
				finally
				{
					// Only a folder mount made here is removed. A drive letter assigned here is
					// kept, and a volume that already had a letter is never mounted or unmounted.
					if (DiagnosticsPartitionMounted && !m_AssignDriveLetter)
					{
						UnmountInstallVolume(MountPoint);
					}
				}
			}
			return (Success);
		}

		//
		// Mount Install Volume
		//
		private bool MountInstallVolume(string mountPoint)
		{
			Boolean Success;
			UInt32 Error;
			// The volume name comes from FindInstallPartition; without it, as after the ESP path,
			// there is nothing to mount.
			if (m_InstallPathVolGuid == null)
			{
				return (false);
			}

			// A folder mount point has to exist before SetVolumeMountPoint is called; a drive
			// letter root needs no folder.
			if (!m_AssignDriveLetter)
			{
				// Ensure Directory Exists.
				Directory.CreateDirectory(mountPoint);
			}

			// SetVolumeMountPoint expects a trailing backslash, so C:\X_tempmount becomes
			// C:\X_tempmount\.
			string mountPointSlashed = (mountPoint.EndsWith("\\")) ? mountPoint : mountPoint + "\\";

			Success = SetVolumeMountPoint(mountPointSlashed, m_InstallPathVolGuid);
			Error = GetLastError();

			if (!Success)
			{
				LogFileMessage("SetVolumeMountPoint failed.  error " + Convert.ToString(Error, 10));
			}
			return (Success);
		}

		//
		// Unmount Install Volume
		//
		private bool UnmountInstallVolume(string mountPoint)
		{
			Boolean Success;

			string mountPointSlashed = (mountPoint.EndsWith("\\")) ? mountPoint : mountPoint + "\\";

			Success = DeleteVolumeMountPoint(mountPointSlashed);

			// Only called for folder mounts, so after the mount point is removed the now-empty
			// folder can be deleted.
			Directory.Delete(mountPoint);

			return (Success);
		}

		//
		// Copy Installation Files To Volume
		//
		private bool InstallFiles(string mountPoint, Boolean EspInstall)
		{
			String InstallFolder = null;

			LogFileMessage("InstallFiles()");

			// InstallMode_NoFileCopy reports success once the volume is mounted, without copying
			// anything.
			if (InstallMode.InstallMode_NoFileCopy == m_InstallMode)
			{
				LogFileMessage("Installation Completed.");
				return (true);
			}
			// ESP installs go under EFI\IXVEVO; other volumes use a top-level MellaDor folder.
			if (EspInstall)
			{
				Directory.CreateDirectory(mountPoint + "\\EFI");
				Directory.CreateDirectory(mountPoint + "\\EFI\\IXVEVO");
				InstallFolder = "\\EFI\\IXVEVO";
			}
			else
			{
				Directory.CreateDirectory(mountPoint + "\\MellaDor");
				InstallFolder = "\\MellaDor";
			}

			// The SystemDiags mode fills SystemDiags, the BIOS update mode fills BIOSUpdate and
			// the BIOS folders, and InstallMode_SupportEnvironment does both.
			if ((InstallMode.InstallMode_SystemDiags == m_InstallMode) ||
				 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
			{
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\SystemDiags");
			}

			if ((InstallMode.InstallMode_HPBiosUpdate == m_InstallMode) ||
				 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
			{
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\BIOSUpdate");
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\BIOS");
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\BIOS\\Current");
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\BIOS\\New");
				Directory.CreateDirectory(mountPoint + InstallFolder + "\\BIOS\\Previous");
			}

			//
			// Clear Attributes if update partition files exist.
			//
			if ((InstallMode.InstallMode_SystemDiags == m_InstallMode) ||
				 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
			{
				// Existing copies are reset to Normal attributes first because File.Copy cannot
				// overwrite a read-only destination.
				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.sig"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.sig", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.s09"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.s09", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\VideoMem.udm"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\VideoMem.udm", FileAttributes.Normal);
				}
				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA32.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA32.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.sig"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.sig", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.s09"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.s09", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\SystemDiags\\VideoMem32.udm"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\SystemDiags\\VideoMem32.udm", FileAttributes.Normal);
				}
			}

			if ((InstallMode.InstallMode_HPBiosUpdate == m_InstallMode) ||
				 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
			{
				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.sig"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.sig", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.s09"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.s09", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA.efi", FileAttributes.Normal);
				}
				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.efi", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.sig"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.sig", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.s09"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.s09", FileAttributes.Normal);
				}

				if (File.Exists(mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA32.efi"))
				{
					File.SetAttributes(mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA32.efi", FileAttributes.Normal);
				}
			}

			try
			{
				if ((InstallMode.InstallMode_SystemDiags == m_InstallMode) ||
					 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
				{
					// Sources come from the working folder, and overwrite is true so that files
					// from an earlier install are replaced.
					File.Copy("c:\\windows\\MellaDor\\SystemDiags.efi", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.efi", true);
					File.Copy("c:\\windows\\MellaDor\\SystemDiags.sig", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.sig", true);
					File.Copy("c:\\windows\\MellaDor\\SystemDiags.s09", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags.s09", true);
					File.Copy("c:\\windows\\MellaDor\\CryptRSA.efi", mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA.efi", true);
					File.Copy("c:\\windows\\MellaDor\\VideoMem.udm", mountPoint + InstallFolder + "\\SystemDiags\\VideoMem.udm", true);
					File.Copy("c:\\windows\\MellaDor\\SystemDiags32.efi", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.efi", true);
					File.Copy("c:\\windows\\MellaDor\\SystemDiags32.sig", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.sig", true);
					File.Copy("c:\\windows\\MellaDor\\SystemDiags32.s09", mountPoint + InstallFolder + "\\SystemDiags\\SystemDiags32.s09", true);
					File.Copy("c:\\windows\\MellaDor\\CryptRSA32.efi", mountPoint + InstallFolder + "\\SystemDiags\\CryptRSA32.efi", true);
					File.Copy("c:\\windows\\MellaDor\\VideoMem32.udm", mountPoint + InstallFolder + "\\SystemDiags\\VideoMem32.udm", true);
				}

				if ((InstallMode.InstallMode_HPBiosUpdate == m_InstallMode) ||
					 (InstallMode.InstallMode_SupportEnvironment == m_InstallMode))
				{

					//
					// If a file is missing we abort creation of the partition.
					//
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate.efi", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.efi", true);
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate.sig", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.sig", true);
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate.s09", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate.s09", true);
					File.Copy("c:\\windows\\MellaDor\\CryptRSA.efi", mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA.efi", true);
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate32.efi", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.efi", true);
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate32.sig", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.sig", true);
					File.Copy("c:\\windows\\MellaDor\\HpBiosUpdate32.s09", mountPoint + InstallFolder + "\\BIOSUpdate\\HpBiosUpdate32.s09", true);
					File.Copy("c:\\windows\\MellaDor\\CryptRSA32.efi", mountPoint + InstallFolder + "\\BIOSUpdate\\CryptRSA32.efi", true);
				}
			}
			catch
			{
				// 
				// We cannot find installation files - error condition 
				//
				LogFileMessage("Files to copy not found.  Aborting Installation.");
				// Any copy failure, such as a missing source, ends the install; files copied
				// before it stay on the volume.
				return (false);
			}

			LogFileMessage("All Files Copied Successfully.");
			LogFileMessage("Installation Completed.");
			return (true);
		}

		//=========================================================================
		// String table Utility APIs
		//=========================================================================

		private string GetLanguageIdentifier(string strName)
		{
			// Uses the first two letters of a lowercase culture name to pick the element tag in
			// the messages XML. The caller lowercases the name, which the pt-br and zh comparisons
			// rely on; empty or unknown names give en-US.
			if (!String.Empty.Equals(strName))
			{
				switch (strName.Substring(0, 2))
				{
					case "ar": return "ar-SA";
					case "bg": return "bg-BG";
					case "ca": return "ca-ES";
					case "pt":
						// pt-br gives pt-BR; pt and every other Portuguese name give pt-PT.
						if ("pt-br".Equals(strName))
							return "pt-BR";
						else
							return "pt-PT";
					case "cs": return "cs-CZ";
					case "da": return "da-DK";
					case "et": return "et-EE";
					case "nl": return "nl-NL";
					case "en": return "en-US";
					case "fi": return "fi-FI";
					case "fr": return "fr-FR";
					case "de": return "de-DE";
					case "el": return "el-GR";
					case "he": return "he-IL";
					case "hu": return "hu-HU";
					case "it": return "it-IT";
					case "ja": return "ja-JP";
					case "ko": return "ko-KR";
					case "lt": return "lt-LT";
					case "lv": return "lv-LV";
					case "nb": return "nb-NO";
					// Norwegian nb, no and nn all share the nb-NO strings.
					case "no": return "nb-NO";
					case "nn": return "nb-NO";
					case "pl": return "pl-PL";
					case "ro": return "ro-RO";
					case "ru": return "ru-RU";
					case "sk": return "sk-SK";
					case "sl": return "sl-SI";
					case "sr": return "sr-BA";
					case "zh":
						// zh-cn, zh-hk and zh-tw map to their own tags; any other Chinese name
						// falls back to zh-CN.
						if ("zh-cn".Equals(strName))
							return "zh-CN";
						else if ("zh-hk".Equals(strName))
							return "zh-HK";
						else if ("zh-tw".Equals(strName))
							return "zh-TW";
						else
							return "zh-CN";
					case "es": return "es-ES";
					case "sv": return "sv-SE";
					case "th": return "th-TH";
					case "tr": return "tr-TR";
					case "uk": return "uk-UA";
					case "hr": return "hr-HR";
					default: return "en-US";
				}
			}
			else
			{
				return "en-US";
			}

		}


		public DialogResult LocalizedMessageDisplay(string MessageTag, MessageBoxButtons Buttons)
		{
			string UICultureName = CultureInfo.CurrentUICulture.Name.ToLower();

			// Silent mode shows nothing and answers Yes, which lets YesNo prompts such as the
			// shrink question go ahead.
			if (!m_SilentMode)
			{
				XmlDocument xmlDoc, XmlDocLang;
				XmlNodeList XmlNodeLang, XmlStringList;
				// Get the language node with the language identifier
				String LangSearchString = GetLanguageIdentifier(UICultureName);

				//
				// Build XML Doc For This Local Language
				//
				Assembly asm;
				Stream strm;
				try
				{
					asm = Assembly.GetExecutingAssembly();
					strm = asm.GetManifestResourceStream("Installer.InstallerMessages.xml");
					xmlDoc = new XmlDocument();
					// With no resolver, the loader fetches no external DTDs or entities that the
					// document refers to.
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(strm);
				}
				catch (Exception e)
				{
					LogFileMessage("Reading InstallerMessages.xml threw an Exception: " + e.Message);
					// A load failure answers No, so a YesNo question counts as declined.
					return (System.Windows.Forms.DialogResult.No);
				}


				// Get the element for the language.
				XmlNodeLang = xmlDoc.GetElementsByTagName(LangSearchString);

				XmlDocLang = new XmlDocument();
				XmlDocLang.XmlResolver = null;
				// The first element named after the language tag is parsed again on its own, so
				// the lookup below finds only that language's strings.
				XmlDocLang.LoadXml(XmlNodeLang[0].OuterXml);
				XmlStringList = XmlDocLang.GetElementsByTagName(MessageTag);
				string OutputMessage = XmlStringList[0].InnerText;

				// ServiceNotification shows the box on the active desktop even when the process
				// has no window of its own.
				return (MessageBox.Show(OutputMessage, "IXVEVO System Diagnostics Installer", Buttons,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification));
			}
			else
			{
				return (DialogResult.Yes);
			}
		}

		public DialogResult MessageDisplay(string MessageString, MessageBoxButtons Buttons)
		{
			// The same dialog for text that is not localized, such as exception messages; silent
			// mode again answers Yes.
			if (!m_SilentMode)
			{
				return (MessageBox.Show(MessageString, "IXVEVO System Diagnostics Installer", Buttons,
					MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1, MessageBoxOptions.ServiceNotification));
			}
			else
			{
				return (DialogResult.Yes);
			}
		}

	}
}
