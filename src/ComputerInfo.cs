/*
 * Builds a machine code from the WMI system product UUID and the machine name, then hex-encodes
 * it.
 */
using System.Management;

namespace LicenseManager
{
    public class ComputerInfo
    {
        public static string uuid
        {
            get
            {
                string _uuid = string.Empty;
                using (ManagementClass computer = new("Win32_ComputerSystemProduct"))
                {
                    ManagementObjectCollection moc = computer.GetInstances();

                    foreach (ManagementObject mbo in moc)
                    {
                        _uuid = mbo.Properties["UUID"].Value.ToString() ?? string.Empty;
                    }
                }
                // Each character becomes two uppercase hex digits. For example, UUID "A" and
                // machine "B" give "A|B", which becomes "417C42". When WMI returns several
                // instances, the last UUID read is used.
                return HexConvert.StringToHex(_uuid + "|" + Environment.MachineName);
            }
        }
    }
}
