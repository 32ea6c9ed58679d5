/*
 * Builds and caches the application's folder paths, starting from the last local fixed disk that
 * WMI reports. It also creates folders with an access rule for the current user, deletes old files
 * by age, writes DataTable contents to text files, and converts DataRow cells and strings without
 * throwing. The path getters share static cache fields that are filled on first use. Each
 * subfolder getter goes through GetWorkAppPath, which queries the disk only while its cache is
 * empty. The typed converters catch parse failures and fall back to 0, false, an empty string or
 * DateTime.MinValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Management;

namespace FrimsFormDataLib
{
    public class Utilities
    {
        /// <summary>
        /// Caches the drive ID returned by GetHardDisk, such as "D:"; it stays null until
        /// GetWorkAppPath first runs.
        /// </summary>
        private static string HARD_DISK = null;
        /// <summary>
        /// These suffixes are joined as disk + CLK_IT_PATH + APP_PATH + subfolder, and each starts
        /// with a backslash so plain concatenation supplies the separators; for disk "D:" the log
        /// folder becomes "D:\it\service\FrimsFormData\log".
        /// </summary>
        public const string CLK_IT_PATH = @"\it\service";
        public const string APP_PATH = @"\FrimsFormData";
        public const string LOG_PATH = @"\log";
        public const string IMG_PATH = @"\img";
        public const string OBJ_PATH = @"\obj";
        public const string DOC_PATH = @"\doc";

        /// <summary>
        /// Per-path caches where an empty string means not yet computed; once set, each value is
        /// returned unchanged for the life of the process.
        /// </summary>
        private static string WORK_PATH = "";
        private static string APP_LOG_PATH = "";
        private static string APP_IMG_PATH = "";
        private static string APP_OBJ_PATH = "";
        private static string APP_DOC_PATH = "";

        public static string GetHardDisk()
        {
            string disk = null;
            // Win32_LogicalDisk rows with DriveType 3 are local fixed disks, and their DeviceID is
            // the drive letter with a colon, such as "C:".
            SelectQuery selCrit = new SelectQuery("select * from win32_logicaldisk where DriveType=3");
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(selCrit);
            List<string> lstHardDisks = new List<string>();
            foreach (ManagementObject mObj in searcher.Get())
            {
                lstHardDisks.Add(mObj["DeviceID"].ToString());
            }
            int count = lstHardDisks.Count;
            // Takes the last disk in WMI enumeration order, so if C: and D: come back in that
            // order the result is "D:".
            string temp = lstHardDisks[count - 1];
            disk = temp;
            return disk;
        }

        public static string GetWorkAppPath()
        {
            // The WMI query runs only while HARD_DISK is empty, so later calls reuse the first
            // disk found even if drives change.
            if (string.IsNullOrEmpty(HARD_DISK)) HARD_DISK = GetHardDisk();
            if (string.IsNullOrEmpty(WORK_PATH))
            {
                string workPath = HARD_DISK + CLK_IT_PATH;
                WORK_PATH = workPath + APP_PATH;
            }
            return WORK_PATH;
        }

        /// <summary>
        /// Each subfolder getter follows the same pattern: on first call it appends its suffix to
        /// GetWorkAppPath() and caches the result, which also fills the disk and work path caches
        /// as a side effect.
        /// </summary>
        public static string GetLogPath()
        {
            if (string.IsNullOrEmpty(APP_LOG_PATH))
            {
                string logPath = GetWorkAppPath();
                APP_LOG_PATH = logPath + LOG_PATH;
            }
            return APP_LOG_PATH;
        }
        
        public static string GetImgPath()
        {
            if (string.IsNullOrEmpty(APP_IMG_PATH))
            {
                string imgPath = GetWorkAppPath();
                APP_IMG_PATH = imgPath + IMG_PATH;
            }
            return APP_IMG_PATH;
        }
        
        public static string GetObjPath()
        {
            if (string.IsNullOrEmpty(APP_OBJ_PATH))
            {
                string objPath = GetWorkAppPath();
                APP_OBJ_PATH = objPath + OBJ_PATH;
            }
            return APP_OBJ_PATH;
        }

        public static string GetDocPath()
        {
            if (string.IsNullOrEmpty(APP_DOC_PATH))
            {
                string objPath = GetWorkAppPath();
                APP_DOC_PATH = objPath + DOC_PATH;
            }
            return APP_DOC_PATH;
        }

        #region - File operation -

        /// <summary>
        /// Returns null when the folder exists or all missing levels were created; otherwise it
        /// returns CreateDir's message for the first level that failed and stops. It splits on
        /// backslashes, so "D:\a\b" gives ["D:","a","b"], and folder grows from "D:" to "D:\a" and
        /// then "D:\a\b".
        /// </summary>
        public static string CheckPath(string mPath)
        {
            string rt = null;
            if (!Directory.Exists(mPath))
            {
                string[] str = mPath.Split('\\');
                string folder = str[0];
                int start = 1;
                // A UNC path such as "\\srv\share\x" splits into ["","","srv","share","x"], so an
                // empty second element marks it. Here folder restarts as "\\srv" and the loop
                // begins at index 3, producing "\\srv\share" and then "\\srv\share\x".
                if (string.IsNullOrEmpty(str[1]))
                {
                    folder = "\\\\" + str[2];
                    start = 3;
                }
                for (int i = start; i < str.Length; i++)
                {
                    folder += "\\" + str[i];
                    if (!Directory.Exists(folder))
                    {
                        // Levels that already exist are skipped, so only newly created folders get
                        // the access rule added by CreateDir.
                        rt = CreateDir(folder);
                        if (rt != null) break;
                    }
                }
            }
            return rt;
        }
        
        /// <summary>
        /// Creates the folder, then adds an Allow FullControl rule for the current Windows user's
        /// SID to its ACL and writes the ACL back. It returns null on success, or the exception
        /// message prefixed with "CheckPath - Error:".
        /// </summary>
        public static string CreateDir(string mPath)
        {
            string rt = null;
            try
            {
                Directory.CreateDirectory(mPath);
                System.Security.AccessControl.DirectorySecurity rule = Directory.GetAccessControl(mPath);
                rule.AddAccessRule(new System.Security.AccessControl.FileSystemAccessRule(System.Security.Principal.WindowsIdentity.GetCurrent().User,
                    System.Security.AccessControl.FileSystemRights.FullControl, System.Security.AccessControl.AccessControlType.Allow));
                Directory.SetAccessControl(mPath, rule);
            }
            catch (Exception ex)
            {
                rt = "CheckPath - Error: " + ex.Message;
            }
            return rt;
        }

        /// <summary>
        /// Walks the tree depth-first and deletes each file whose creation time is at least 7 whole
        /// days before now. It then removes every folder left with no files and no subfolders,
        /// including FolderName itself.
        /// </summary>
        public static void ClearFolder(string FolderName)
        {
            DateTime NowTime = DateTime.Now;
            DirectoryInfo dir = new DirectoryInfo(FolderName);
            //删除当前文件夹中的文件
            foreach (FileInfo fi in dir.GetFiles())
            {
                DateTime dt = fi.CreationTime;
                // TimeSpan.Days counts only whole days, so a file created 6 days and 23 hours ago
                // gives 6 and is kept.
                if ((NowTime - dt).Days >= 7)
                {
                    fi.Delete();
                }
            }
            //删除当前文件夹中的文件夹
            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                // Subfolders are cleaned before the emptiness check below, so a subfolder emptied
                // here is already deleted and its parent can be removed in the same pass.
                ClearFolder(di.FullName);
            }
            //判断当前文件夹下的子文件夹中是否含有文件或文件夹，如果没有则删除当前文件夹
            if (Directory.GetFiles(FolderName).Length == 0 && Directory.GetDirectories(FolderName).Length == 0)
                Directory.Delete(FolderName);
        }

        /// <summary>
        /// Same walk as the one-argument overload, but a file is deleted only when its age in whole
        /// days is strictly greater than keepDays. With keepDays 7, a file 7 days and 12 hours old
        /// gives Days = 7 and is kept, while the fixed overload deletes it.
        /// </summary>
        public static void ClearFolder(string FolderName,int keepDays)
        {
            DateTime NowTime = DateTime.Now;
            DirectoryInfo dir = new DirectoryInfo(FolderName);
            //删除当前文件夹中的文件
            foreach (FileInfo fi in dir.GetFiles())
            {
                DateTime dt = fi.CreationTime;
                if ((NowTime - dt).Days > keepDays)
                {
                    fi.Delete();
                }
            }
            //删除当前文件夹中的文件夹
            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName, keepDays) ;
            }
            //判断当前文件夹下的子文件夹中是否含有文件或文件夹，如果没有则删除当前文件夹
            if (Directory.GetFiles(FolderName).Length == 0 && Directory.GetDirectories(FolderName).Length == 0)
                Directory.Delete(FolderName);
        }

        #endregion

        #region - Default Conert -

        /// <summary>
        /// Overwrites mFileName with three header lines (column names, .NET type names, MaxLength
        /// values), followed by one comma-separated line per row. It returns null, or the message
        /// of an exception thrown while writing.
        /// </summary>
        public static string ToCSV(DataTable dt, string mFileName)
        {
            if (File.Exists(mFileName)) File.Delete(mFileName);

            string rt = null;
            using (StreamWriter sw = new StreamWriter(mFileName, false))
            {
                try
                {
                    //headers    
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sw.Write(dt.Columns[i]);
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(",");
                        }
                    }
                    sw.Write(sw.NewLine);
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sw.Write(dt.Columns[i].DataType.ToString());
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(",");
                        }
                    }
                    sw.Write(sw.NewLine);
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        // DataColumn.MaxLength is -1 for columns with no length limit, so such
                        // columns write -1 on this line.
                        sw.Write(dt.Columns[i].MaxLength.ToString());
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(",");
                        }
                    }
                    sw.Write(sw.NewLine);
                    foreach (DataRow dr in dt.Rows)
                    {
                        for (int i = 0; i < dt.Columns.Count; i++)
                        {
                            // A DBNull cell writes nothing, leaving an empty field between its
                            // commas.
                            if (!Convert.IsDBNull(dr[i]))
                            {
                                string value = dr[i].ToString();
                                // Fields that contain a comma, quote or newline are wrapped in
                                // quotes with inner quotes doubled, so a"b,c is written as
                                // "a""b,c".
                                if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
                                {
                                    value = string.Format("\"{0}\"", value.Replace("\"", "\"\""));
                                    sw.Write(value);
                                }
                                else
                                {
                                    sw.Write(dr[i].ToString());
                                }
                            }
                            if (i < dt.Columns.Count - 1)
                            {
                                sw.Write(",");
                            }
                        }
                        sw.Write(sw.NewLine);
                    }
                }
                catch (Exception ex)
                {
                    rt = ex.Message;
                }
            }
            return rt;
        }

        /// <summary>
        /// Writes each column name on its own line and then each column's type name on its own
        /// line; no row data is written. For columns A (string) and B (int) the file is "A", "B",
        /// "System.String", "System.Int32", each ending with a newline. It returns null or the
        /// exception message.
        /// </summary>
        public static string ToTXT(DataTable dt, string mFileName)
        {
            if (File.Exists(mFileName)) File.Delete(mFileName);

            string rt = null;
            using (StreamWriter sw = new StreamWriter(mFileName, false))
            {
                try
                {
                    //headers    
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sw.Write(dt.Columns[i]);
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(Environment.NewLine);
                        }
                    }
                    sw.Write(sw.NewLine);
                    for (int i = 0; i < dt.Columns.Count; i++)
                    {
                        sw.Write(dt.Columns[i].DataType.ToString());
                        if (i < dt.Columns.Count - 1)
                        {
                            sw.Write(Environment.NewLine);
                        }
                    }
                    sw.Write(sw.NewLine);
                }
                catch (Exception ex)
                {
                    rt = ex.Message;
                }
            }
            return rt;
        }

        #endregion

        /// <summary>
        /// Null or empty input gives an empty string. Decoded bytes are read as ASCII, so any byte
        /// above 127 becomes '?'. Invalid Base64 throws a FormatException out of
        /// Convert.FromBase64String to the caller.
        /// </summary>
        public static string DecodeBase64(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;

            byte[] decoded = Convert.FromBase64String(value);
            string nv = System.Text.Encoding.ASCII.GetString(decoded);
            return nv;
        }

        /// <summary>
        /// Returns "" when the column does not exist; DBNull also converts to "". Trailing
        /// whitespace is trimmed, so a padded value "AB  " comes back as "AB".
        /// </summary>
        public static string GetStringValue(DataRow dr, string columnName)
        {
            string val = "";
            if (dr.Table.Columns.Contains(columnName))
                val = dr[columnName].ToString().TrimEnd();
            return val;
        }

        /// <summary>
        /// Chooses a converter by the runtime type of the cell value. Reading dr[columnName] throws
        /// when the column does not exist. DBNull, decimal and other unlisted types fall to the
        /// string branch, and DateTime cells come back as a formatted string, not as a DateTime.
        /// </summary>
        public static object GetValue(DataRow dr, string columnName)
        {
            object val = 0;
            string type = dr[columnName].GetType().ToString();
            if (type == "System.Int16") val = GetShortValue(dr, columnName);
            else if (type == "System.Int32") val = GetIntegerValue(dr, columnName);
            else if (type == "System.Int64") val = GetLongValue(dr, columnName);
            else if (type == "System.Double") val = GetDoubleValue(dr, columnName);
            else if (type == "System.DateTime") val = GetDateTimeValue(dr, columnName);
            else if (type == "System.Boolean") val = GetBoolValue(dr, columnName);
            else val = GetStringValue(dr, columnName);
            return val;
        }

        /// <summary>
        /// Each typed getter parses the trimmed string form of the cell and returns 0 on any
        /// failure, including empty, non-numeric or out-of-range text; for example, "70000"
        /// overflows a short and gives 0.
        /// </summary>
        public static short GetShortValue(DataRow dr, string columnName)
        {
            short val = 0;
            string tmp = GetStringValue(dr, columnName);
            try { val = short.Parse(tmp); } catch { }
            return val;
        }

        public static int GetIntegerValue(DataRow dr, string columnName)
        {
            int val = 0;
            string tmp = GetStringValue(dr, columnName);
            try { val = int.Parse(tmp); } catch { }
            return val;
        }

        public static long GetLongValue(DataRow dr, string columnName)
        {
            long val = 0;
            string tmp = GetStringValue(dr, columnName);
            try { val = long.Parse(tmp); } catch { }
            return val;
        }

        public static double GetDoubleValue(DataRow dr, string columnName)
        {
            double val = 0;
            string tmp = GetStringValue(dr, columnName);
            try { val = double.Parse(tmp); } catch { }
            return val;
        }

        /// <summary>
        /// bool.Parse accepts only "True" or "False" (ignoring case), so cell text "1" gives false.
        /// </summary>
        public static bool GetBoolValue(DataRow dr, string columnName)
        {
            bool val = false;
            string tmp = GetStringValue(dr, columnName);
            try { val = bool.Parse(tmp); } catch { }
            return val;
        }

        /// <summary>
        /// Returns the value formatted as "yyyy-MM-dd HH:mm:ss", or "" when the text cannot be
        /// parsed as a date in the current culture.
        /// </summary>
        public static string GetDateTimeValue(DataRow dr, string columnName)
        {
            string val = "";
            string tmp = GetStringValue(dr, columnName);
            try { val = DateTime.Parse(tmp).ToString("yyyy-MM-dd HH:mm:ss"); } catch { }
            return val;
        }

        /// <summary>
        /// Returns DateTime.MinValue when the cell is missing, empty or not parseable.
        /// </summary>
        public static DateTime GetDateTime(DataRow dr, string columnName)
        {
            DateTime val = DateTime.MinValue;
            string tmp = GetStringValue(dr, columnName);
            try { val = DateTime.Parse(tmp); } catch { }
            return val;
        }

        /// <summary>
        /// Convert.ToInt64 returns 0 for null and rounds a double to the nearest even integer, so
        /// 2.5 gives 2. Non-numeric strings throw and fall back to 0.
        /// </summary>
        public static long GetLong(object oobj)
        {
            long val = 0;
            try 
            {
                val = Convert.ToInt64(oobj);
            } catch { }
            return val;
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for a null string; text that is not numeric or is out of range
        /// also ends up as 0 through the catch.
        /// </summary>
        public static int getInteger(string str)
        {
            int val = 0;
            try { val = Convert.ToInt32(str); } catch { }
            return val;
        }

        public static long getLong(string str)
        {
            long val = 0;
            try { val = Convert.ToInt64(str); } catch { }
            return val;
        }

        /// <summary>
        /// double.Parse throws on null or non-numeric text, and both cases return 0.
        /// </summary>
        public static double getDouble(string str)
        {
            double val = 0;
            try { val = double.Parse(str); } catch { }
            return val;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 are computed from raw tick counts, so dt.Kind is ignored
        /// and a local time is treated as if it were UTC. For example, 1970-01-02 00:00 gives
        /// 86400000.
        /// </summary>
        public static long ConvertUtcDateTimeToJavaMiliSecond(DateTime dt)
        {
            DateTime start;
            TimeSpan ts;
            start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            ts = new TimeSpan(dt.Ticks - start.Ticks);
            return (long)ts.TotalMilliseconds;
        }
    }
}
