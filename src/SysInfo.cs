/*
 * Single shared instance that resolves and creates working directories under the last fixed drive
 * reported by WMI: server folders (orders, dc, signature, logs, uploadlogs, push, uploaddata,
 * temp) under <drive>\brimswebservice\server, and local folders (orders, Submit, messages,
 * locations) under <drive>\brimswebservice\local. The directory getters walk the same chain of
 * drive, root, branch and leaf, fill each cached field on first use and create a missing directory
 * at that moment. Failures are not thrown: the getter returns "Error" followed by the exception
 * text, and the image and id getters pass such a string on after finding "Error" in the orders
 * path.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Management;


namespace FrimsFormDataLib
{
    public sealed class SysInfo
    {
        /// <summary>
        /// Eagerly created singleton; the private constructor makes instance the only way in, so
        /// every caller shares the cached path fields below.
        /// </summary>
        public static readonly SysInfo instance = new SysInfo();

        private SysInfo() { }

        /// <summary>
        /// Cache for GetResourcePath; null until the first call.
        /// </summary>
        private string RESOURCE_PATH = null;
        /// <summary>
        /// RESOURCE_PATH 资料路径
        /// </summary>        
        /// <returns></returns>
        public string GetResourcePath()
        {
            // Cached after the first call; the value is the executing assembly's simple name, not
            // a file path.
            if (RESOURCE_PATH == null)
            {
                RESOURCE_PATH = Assembly.GetExecutingAssembly().GetName().Name;
            }
            return RESOURCE_PATH;
        }

        private string PROJECT_PATH = null;
        /// <summary>
        /// 举例 D:\\wwwroot\\outsite\\src
        /// PROJECT_PATH 项目存放路径
        /// </summary>        
        /// <returns></returns>
        public string GetProjectPath()
        {
            if (PROJECT_PATH == null)
            {
                // CodeBase is a URI string, so its local path gives the directory.
                PROJECT_PATH = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
            }
            return PROJECT_PATH;
        }

        /// <summary>
        /// Cached path levels: HARD_DISK is the drive (e.g. "D:"), BWS the brimswebservice root,
        /// BWS_SERVR and BWS_LOCAL its server and local branches, and the rest the leaf folders;
        /// null means not yet resolved.
        /// </summary>
        private string HARD_DISK = null;
        private string BWS = null;
        private string BWS_SERVR = null;
        private string BWS_LOCAL = null;

        private string BWS_SERVR_LOG = null;
        private string BWS_SERVR_UPL_LOG = null;
        private string BWS_SERVR_ORDER = null;
        private string BWS_SERVR_DOC_C = null;
        private string BWS_SERVR_SIGNATURE = null;
        private string BWS_SERVR_PUSH = null;

        private string BWS_LOCAL_ORDER = null;
        private string BWS_LOCAL_SUBMIT = null;
        private string BWS_LOCAL_MESAG = null;
        private string BWS_LOCAL_LOCAT = null;

       

        /// <summary>
        /// imgs文件
        /// </summary>
        /// <returns></returns>
        public string GetImagesPath()
        {
           
            // Rebuilt on every call, unlike the cached leaves: the images folder is checked and
            // created each time under the orders path.
            string strImgs = null;
            try
            {
                string strOrders = GetServerOrderPath();
                // GetServerOrderPath reports failure by returning "Error" plus exception text, so
                // a match here skips the directory work and that string is returned as is.
                if (strOrders.IndexOf("Error") == -1)
                {
                    // Example: orders at D:\brimswebservice\server\orders gives
                    // D:\brimswebservice\server\orders\images. The shared field is overwritten, so
                    // it holds whichever image path GetImagesPath or GetImagesPathN built last.
                    BWS_SERVR_ORDER_IMGS = strOrders + "\\images";
                    if (!Directory.Exists(BWS_SERVR_ORDER_IMGS)) 
                        Directory.CreateDirectory(BWS_SERVR_ORDER_IMGS);
                    strImgs = BWS_SERVR_ORDER_IMGS;
                }
                else
                    strImgs=strOrders;

            }
            catch (Exception ex)
            {
                // The concatenation uses the exception's ToString, so the returned string carries
                // the type, message and stack trace after "Error".
                strImgs = "Error" + ex;
            }
            return strImgs;
        }

        /// <summary>
        /// images+num文件
        /// </summary>
        /// <returns></returns>
        public string GetImagesPathN(int iNum)
        {

            // Same as GetImagesPath, but each number gives its own images folder under the orders
            // path.
            string strImgs = null;
            try
            {
                string strOrders = GetServerOrderPath();
                if (strOrders.IndexOf("Error") == -1)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(strOrders);
                    sb.Append("\\images");
                    // The number is appended with no separator: iNum 3 yields ...\orders\images3,
                    // and a negative iNum yields ...\images-3.
                    sb.Append(iNum);
                    BWS_SERVR_ORDER_IMGS = sb.ToString();
                    if (!Directory.Exists(BWS_SERVR_ORDER_IMGS))
                        Directory.CreateDirectory(BWS_SERVR_ORDER_IMGS);
                    strImgs = BWS_SERVR_ORDER_IMGS;
                }
                else
                    strImgs = strOrders;

            }
            catch (Exception ex)
            {
                strImgs = "Error" + ex;
            }
            return strImgs;
        }

        public string GetTempIdPath(string strId)
        {
            string IdPath = null;
            try
            {
                // Uses the same orders path as the image getters and passes an "Error" result on
                // unchanged.
                string strOrders = GetServerOrderPath();
                if (strOrders.IndexOf("Error") == -1)
                {
                    // strId is appended as given, directly under the orders folder; for example,
                    // "A12" gives ...\orders\A12.
                    string strTempIdPath = strOrders + "\\" + strId;
                    if (!Directory.Exists(strTempIdPath)) 
                        Directory.CreateDirectory(strTempIdPath);
                    IdPath = strTempIdPath;
                }
                else
                    IdPath = strOrders;
            }
            catch (Exception ex)
            {
                IdPath = "Error" + ex;
            }
            return IdPath;
        }
        public string GetServerOrderPath()
        {
            
            string BWS_SERVR_ORDER_Path = null;
            try
            {
                // GetHardDisk fills HARD_DISK itself, so its return value is not needed here. If
                // WMI reports no fixed drive, its index throws, and the catch below turns that
                // into an "Error" string.
                if (HARD_DISK == null) GetHardDisk();

                // Each level is assigned and created only while its field is null, so after the
                // first successful call the cached chain is reused and the disk is not checked
                // again for these levels.
                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                // Orders leaf: the first call yields e.g. D:\brimswebservice\server\orders;
                // GetImagesPath, GetImagesPathN and GetTempIdPath all build on this value.
                if (BWS_SERVR_ORDER == null)
                {
                    BWS_SERVR_ORDER = BWS_SERVR + "\\orders";
                    if (!Directory.Exists(BWS_SERVR_ORDER)) Directory.CreateDirectory(BWS_SERVR_ORDER);
                }
                BWS_SERVR_ORDER_Path = BWS_SERVR_ORDER;
            }
            catch (Exception ex)
            {
                // The return is either a real path or an "Error" string; callers here test it with
                // IndexOf("Error") rather than catching.
                BWS_SERVR_ORDER_Path = "Error" + ex;
            }
            return BWS_SERVR_ORDER_Path;
        }

        /// <summary>
        /// dc文件
        /// </summary>
        /// <returns></returns>
        public string GetDocumentCapturePath()
        {
            string DC_Path = null;
            try
            {
                // Same root and server steps as GetServerOrderPath; whichever getter runs first
                // fills BWS and BWS_SERVR for all the others.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                // Document capture leaf at <drive>\brimswebservice\server\dc.
                if (BWS_SERVR_DOC_C == null)
                {
                    BWS_SERVR_DOC_C = BWS_SERVR + "\\dc";
                    if (!Directory.Exists(BWS_SERVR_DOC_C)) Directory.CreateDirectory(BWS_SERVR_DOC_C);
                }
                DC_Path = BWS_SERVR_DOC_C;
            }
            catch (Exception ex)
            {
                DC_Path = "Error" + ex;
            }
            return DC_Path;
        }

        public string GetSignaturePath()
        {
            string BWS_SERVR_SIGNATURE_Path = null;
            try
            {
                // Order matters: HARD_DISK must be set before BWS is built, because a null
                // HARD_DISK would concatenate to a root of just "\brimswebservice".
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                // Signature leaf, e.g. D:\brimswebservice\server\signature, cached in
                // BWS_SERVR_SIGNATURE after it is first created.
                if (BWS_SERVR_SIGNATURE == null)
                {
                    BWS_SERVR_SIGNATURE = BWS_SERVR + "\\signature";
                    if (!Directory.Exists(BWS_SERVR_SIGNATURE)) Directory.CreateDirectory(BWS_SERVR_SIGNATURE);
                }
                BWS_SERVR_SIGNATURE_Path = BWS_SERVR_SIGNATURE;
            }
            catch (Exception ex)
            {
                BWS_SERVR_SIGNATURE_Path = "Error" + ex;
            }
            return BWS_SERVR_SIGNATURE_Path;
        }


        public string GetServerLogPath()
        {
            string BWS_SERVR_LOG_Path = null;
            try
            {
                // Follows the same lazy chain; a failure anywhere in the chain yields the "Error"
                // string rather than a partial path.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                // Server log leaf at ...\server\logs, separate from the uploadlogs folder built by
                // GetServerUploadLogPath.
                if (BWS_SERVR_LOG == null)
                {
                    BWS_SERVR_LOG = BWS_SERVR + "\\logs";
                    if (!Directory.Exists(BWS_SERVR_LOG)) Directory.CreateDirectory(BWS_SERVR_LOG);
                }
                BWS_SERVR_LOG_Path = BWS_SERVR_LOG;
            }
            catch (Exception ex)
            {
                BWS_SERVR_LOG_Path = "Error" + ex;
            }
            return BWS_SERVR_LOG_Path;
        }



        public string GetServerUploadLogPath()
        {
            string BWS_SERVR_UPL_LOG_Path = null;
            try
            {
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_UPL_LOG == null)
                {
                    BWS_SERVR_UPL_LOG = BWS_SERVR + "\\uploadlogs";
                    if (!Directory.Exists(BWS_SERVR_UPL_LOG)) Directory.CreateDirectory(BWS_SERVR_UPL_LOG);
                }
                BWS_SERVR_UPL_LOG_Path = BWS_SERVR_UPL_LOG;
            }
            catch (Exception ex)
            {
                BWS_SERVR_UPL_LOG_Path = "Error" + ex;
            }
            return BWS_SERVR_UPL_LOG_Path;
        }



        public string GetServerPushPath()
        {
            string BWS_SERVR_PUSH_Path = null;
            try
            {
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_PUSH == null)
                {
                    // Push leaf at ...\server\push.
                    BWS_SERVR_PUSH = BWS_SERVR + "\\push";
                    if (!Directory.Exists(BWS_SERVR_PUSH)) Directory.CreateDirectory(BWS_SERVR_PUSH);
                }
                BWS_SERVR_PUSH_Path = BWS_SERVR_PUSH;
            }
            catch (Exception ex)
            {
                BWS_SERVR_PUSH_Path = "Error" + ex;
            }
            return BWS_SERVR_PUSH_Path;
        }



        public string GetLocalOrderPath()
        {
            string BWS_LOCAL_ORDER_Path = null;
            try
            {
                // The local getters share HARD_DISK and BWS with the server getters but branch
                // into BWS_LOCAL instead of BWS_SERVR.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                // The first local getter to run creates <drive>\brimswebservice\local and caches
                // it for GetLocalSubmitPath, GetLocalMessagePath and GetLocalLocationPath.
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL)) Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_ORDER == null)
                {
                    // Local orders leaf, e.g. D:\brimswebservice\local\orders, a different folder
                    // from the server orders folder of the same name.
                    BWS_LOCAL_ORDER = BWS_LOCAL + "\\orders";
                    if (!Directory.Exists(BWS_LOCAL_ORDER)) Directory.CreateDirectory(BWS_LOCAL_ORDER);
                }
                BWS_LOCAL_ORDER_Path = BWS_LOCAL_ORDER;
            }
            catch (Exception ex)
            {
                BWS_LOCAL_ORDER_Path = "Error" + ex;
            }
            return BWS_LOCAL_ORDER_Path;
        }

        public string GetLocalSubmitPath()
        {
            string BWS_LOCAL_SUBMIT_Path = null;
            try
            {
                // Reuses the cached root and local branch when another local getter has already
                // run.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL)) Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_SUBMIT == null)
                {
                    // Only this leaf name has a capital letter; because Windows paths ignore case,
                    // an existing "submit" folder also passes the Exists check.
                    BWS_LOCAL_SUBMIT = BWS_LOCAL + "\\Submit";
                    if (!Directory.Exists(BWS_LOCAL_SUBMIT)) Directory.CreateDirectory(BWS_LOCAL_SUBMIT);
                }
                BWS_LOCAL_SUBMIT_Path = BWS_LOCAL_SUBMIT;
            }
            catch (Exception ex)
            {
                BWS_LOCAL_SUBMIT_Path = "Error" + ex;
            }
            return BWS_LOCAL_SUBMIT_Path;
        }


        public string GetLocalMessagePath()
        {
            string BWS_LOCAL_MESAG_Path = null;
            try
            {
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL)) Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_MESAG == null)
                {
                    // Local message leaf at ...\local\messages.
                    BWS_LOCAL_MESAG = BWS_LOCAL + "\\messages";
                    if (!Directory.Exists(BWS_LOCAL_MESAG)) Directory.CreateDirectory(BWS_LOCAL_MESAG);
                }
                BWS_LOCAL_MESAG_Path = BWS_LOCAL_MESAG;
            }
            catch (Exception ex)
            {
                BWS_LOCAL_MESAG_Path = "Error" + ex;
            }
            return BWS_LOCAL_MESAG_Path;
        }

        public string GetLocalLocationPath()
        {
            string BWS_LOCAL_LOCAT_Path = null;
            try
            {
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_LOCAL == null)
                {
                    BWS_LOCAL = BWS + "\\local";
                    if (!Directory.Exists(BWS_LOCAL)) Directory.CreateDirectory(BWS_LOCAL);
                }
                if (BWS_LOCAL_LOCAT == null)
                {
                    // Local location leaf at ...\local\locations.
                    BWS_LOCAL_LOCAT = BWS_LOCAL + "\\locations";
                    if (!Directory.Exists(BWS_LOCAL_LOCAT)) Directory.CreateDirectory(BWS_LOCAL_LOCAT);
                }
                BWS_LOCAL_LOCAT_Path = BWS_LOCAL_LOCAT;
            }
            catch (Exception ex)
            {
                BWS_LOCAL_LOCAT_Path = "Error" + ex;
            }
            return BWS_LOCAL_LOCAT_Path;
        }

        /// <summary>
        /// Last image folder built by GetImagesPath or GetImagesPathN; it is reassigned on every
        /// call rather than cached.
        /// </summary>
        private string BWS_SERVR_ORDER_IMGS = null;

        private string BWS_SERVR_UPL_DATA = null;
        public string GetUploadDataFilePath()
        {
            string BWS_SERVR_UPL_DATA_path = null;
            try
            {
                // Goes through the server branch and shares BWS_SERVR with the other server
                // getters.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_UPL_DATA == null)
                {
                    BWS_SERVR_UPL_DATA = BWS_SERVR + "\\uploaddata";
                    if (!Directory.Exists(BWS_SERVR_UPL_DATA)) Directory.CreateDirectory(BWS_SERVR_UPL_DATA);
                }
                BWS_SERVR_UPL_DATA_path = BWS_SERVR_UPL_DATA;
            }
            catch (Exception ex)
            {
                BWS_SERVR_UPL_DATA_path = "Error" + ex;
            }
            return BWS_SERVR_UPL_DATA_path;
        }

        private string BWS_SERVR_TEMP = null;
        public string GetServerTemporaryPath()
        {
            string BWS_SERVR_TEMP_Path = null;
            try
            {
                // As in the other getters, a directory removed after caching is not recreated,
                // because the null checks skip it.
                if (HARD_DISK == null) GetHardDisk();

                if (BWS == null)
                {
                    BWS = HARD_DISK + "\\brimswebservice";
                    if (!Directory.Exists(BWS)) Directory.CreateDirectory(BWS);
                }
                if (BWS_SERVR == null)
                {
                    BWS_SERVR = BWS + "\\server";
                    if (!Directory.Exists(BWS_SERVR)) Directory.CreateDirectory(BWS_SERVR);
                }
                if (BWS_SERVR_TEMP == null)
                {
                    // Temporary leaf at ...\server\temp, resolved once like the others.
                    BWS_SERVR_TEMP = BWS_SERVR + "\\temp";
                    if (!Directory.Exists(BWS_SERVR_TEMP)) Directory.CreateDirectory(BWS_SERVR_TEMP);
                }
                BWS_SERVR_TEMP_Path = BWS_SERVR_TEMP;
            }
            catch (Exception ex)
            {
                BWS_SERVR_TEMP_Path = "Error" + ex;
            }
            return BWS_SERVR_TEMP_Path;
        }

        public string GetHardDisk()
        {
            // Only the first successful call queries WMI; the drive string is then cached for the
            // life of the singleton.
            if (HARD_DISK == null)
            {
                // GetHardDisks returns the drives in the order WMI enumerates them.
                List<string> devices = GetHardDisks();
                int num = devices.Count;
                // Takes the last entry: with devices ["C:", "D:"], num is 2 and D: is chosen. An
                // empty list makes the index -1 and throws, and this method does not catch that.
                string device = devices[num - 1];
                HARD_DISK = device;            
            }

            return HARD_DISK;

        }

        private List<string> GetHardDisks()
        {

            // DriveType=3 limits the WMI query to local fixed disks, leaving out removable,
            // network and optical drives.
            SelectQuery sq = new SelectQuery("select * from win32_logicaldisk where DriveType=3");
            ManagementObjectSearcher mos = new ManagementObjectSearcher(sq);
            List<string> devices = new List<string>();
            foreach (ManagementObject mo in mos.Get())
            {
                // DeviceID holds the drive letter with its colon, e.g. "C:", which the getters
                // join with "\brimswebservice".
                devices.Add(mo["DeviceID"].ToString());
            }
            return devices;
        }
    }
}
