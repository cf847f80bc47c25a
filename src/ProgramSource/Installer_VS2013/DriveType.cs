using System.Windows.Forms;
using System.Management;
using System.IO;

/// <summary>
/// The numeric values are part of the contract: raw drive-type codes are cast directly to this
/// enum, so existing values must not be renumbered or reordered.
/// </summary>
public enum DriveType : uint
{
    /// <summary>
    /// The drive type cannot be determined.
    /// </summary>
    Unknown = 0,
    /// <summary>
    /// The root path is invalid; for example, there is no volume mounted at the specified path.
    /// </summary>
    Error = 1,
    /// <summary>
    /// The drive has removable media; for example, a floppy drive, thumb drive, or flash card reader.
    /// </summary>
    Removable = 2,
    /// <summary>
    /// The drive has fixed media; for example, a hard disk drive or flash drive.
    /// </summary>
    Fixed = 3,
    /// <summary>
    /// The drive is a remote (network) drive.
    /// </summary>
    Remote = 4,
    /// <summary>
    /// The drive is a CD-ROM drive.
    /// </summary>
    CDROM = 5,
    /// <summary>
    /// The drive is a RAM disk.
    /// </summary>
    RAMDisk = 6

}
