// Stand-in for System.Management (WMI), which Mono does not implement: only the members this
// project calls. It answers "select * from win32_logicaldisk where DriveType=N" from this machine's
// drives (System.IO.DriveInfo); DeviceID is the drive's name without its trailing separator, as
// WMI gives "C:" for C:\ (so "" for "/", and DeviceID + @"\dir" is a rooted path under MONO_IOMAP).
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class SelectQuery
    {
        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }

        public string QueryString { get; private set; }
    }

    public class ManagementObjectSearcher
    {
        private readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            // Win32_LogicalDisk's DriveType numbers are those of System.IO.DriveType (3 = Fixed).
            Match match = Regex.Match(query.QueryString, @"DriveType\s*=\s*(\d+)", RegexOptions.IgnoreCase);
            var disks = new List<ManagementObject>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (!match.Success || drive.DriveType == (DriveType)int.Parse(match.Groups[1].Value))
                    disks.Add(new ManagementObject(drive.Name.TrimEnd(Path.DirectorySeparatorChar)));
            }
            return disks;
        }
    }

    public class ManagementObject
    {
        private readonly string deviceId;

        public ManagementObject(string deviceId)
        {
            this.deviceId = deviceId;
        }

        public object this[string propertyName]
        {
            get { return propertyName == "DeviceID" ? deviceId : null; }
        }
    }
}
