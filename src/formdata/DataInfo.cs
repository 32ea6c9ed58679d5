/*
 * Reads a multipart form-data request, checks its headers and the device's cell number, and wraps
 * the parsed parts in a FormDataObj that the per-method handlers use. GetFormDataObj and
 * GetMFormDataObj buffer the body, read the CellNo and MethodName headers, look up the user and
 * then parse. Each step runs only while result.Detail is still empty, so the first error skips
 * everything after it. When any error is recorded and both headers are present, the raw body is
 * saved under an hourly folder of the upload data path. The other helpers read named fields, copy
 * parameters into Item lists and write uploaded files without overwriting existing ones.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ServiceModel.Web;

using HttpMultipartParser;

using FrimsFormDataLib.frims;

namespace FrimsFormDataLib.formdata
{
    public class DataInfo
    {
        public const string LOCAL_PATH = "F:\\FRIMSUpdateHx";

        /// <summary>
        /// Method names that the dispatchers compare with FormDataObj.Method, which comes from the
        /// client's "Method" form field, not from the MethodName header.
        /// </summary>
        public static String LOG_IN_PRO = "LOG_IN_PRO";
        public static String LOG_OFF_PRO = "LOG_OFF_PRO";

        public static String GET_ORD_DATA = "GET_ORD_DATA";
        public static String GET_MSG_DATA = "GET_MSG_DATA";
        public static String GET_DAILY_LOG_ITEM = "GET_DAILY_LOG_ITEM";
        public static String GET_ORD_EXCEPTION_ITEM = "GET_ORD_EXCEPTION_ITEM";
        public static String UPL_ORD_EXCEPTION_DATA = "UPL_ORD_EXCEPTION_DATA";
        public static String GET_ORD_EXTRA_SRV_ITEM = "GET_ORD_EXTRA_SRV_ITEM";
        public static String UPL_ORD_EXTRA_SRV_DATA = "UPL_ORD_EXTRA_SRV_DATA";

        public static String UPL_FD_ORD_GET = "UPL_FD_ORD_GET";
        public static String UPL_FD_ORD_DEL = "UPL_FD_ORD_DEL";
        public static String UPL_FD_ORD_STATUS = "UPL_FD_ORD_STATUS";
        public static String UPL_FD_GPS_DATA = "UPL_FD_GPS_DATA";
        public static String UPL_FD_DOC_CAPTURE = "UPL_FD_DOC_CAPTURE";
        public static String UPL_FD_ORD_COMPLETED = "UPL_FD_ORD_COMPLETED";
        public static String UPL_FD_SCAN_PICKUP = "UPL_FD_SCAN_PICKUP";
        public static String UPL_FD_DAILY_LOG = "UPL_FD_DAILY_LOG";
        public static String UPL_FD_DOC_SCAN = "UPL_FD_DOC_SCAN";

        /// <summary>
        /// Messages appended to Result.Detail; the ones ending in ": " are followed by an exception
        /// message.
        /// </summary>
        public static String ERR_WRONG_HEADER_DATA = "Header Data Error.";
        public static String ERR_GET_HEADER_DATA = "Get Header Data Error: ";
        public static String ERR_FILE_WRITE = "File Write Error: ";
        public static String ERR_INPUT_DATA_PARSER = "Input Data Parser Error: ";
        public static String ERR_WRONG_USER_PSWD = "Wrong User or Password.";
        public static String ERR_WRONG_CELL_NO = "Wrong Cell Number.";
        public static String ERR_WRONG_METHOD = "Wrong Method.";
        public static String ERR_NO_ITEM_DATA = "No Upload Item Data.";
        public static String ERR_NO_UPLOAD_FILE = "No Upload File";
        public static String ERR_UPLOAD_ITEM_DATA = "Upload Item Data Error";
        /// <summary>
        /// Returns a FormDataObj only when no error was recorded, and null otherwise, so callers
        /// test result.Detail.Count before using the object.
        /// </summary>
        public static FormDataObj GetFormDataObj(IncomingWebRequestContext webRequestContext, Stream stream, Result result)
        {
            String cellNo = null;
            String methodName = null;
            BasicUserInfo uInfo = null;
            FormDataObj obj = null;

            // The body is copied to memory so it can be read again from position 0: once by the
            // parser and once more by SaveLocalFile when an error occurs.
            MemoryStream mStream = new System.IO.MemoryStream();
            stream.CopyTo(mStream);
            mStream.Position = 0;

            // A request with no headers at all is reported the same way as a missing CellNo.
            if (webRequestContext.Headers.Count > 0)
            {
                cellNo = GetHeaderData(result, webRequestContext, "CellNo");
                methodName = GetHeaderData(result, webRequestContext, "MethodName");
                // Only CellNo is required here; MethodName is used just for the name of the saved
                // error file.
                if (string.IsNullOrEmpty(cellNo))
                    result.Detail.Add(DataInfo.ERR_WRONG_HEADER_DATA);
            }
            else
            {
                result.Detail.Add(DataInfo.ERR_WRONG_HEADER_DATA);
            }

            if (result.Detail.Count == 0)
            {
                BasicUserPro uPro = new BasicUserPro();
                // CheckUser reports an unknown cell number by adding to result.Detail, which stops
                // the parsing step below.
                uPro.CheckUser(result, cellNo, out uInfo);
                if (result.Detail.Count == 0)
                {
                    // Rewinds the buffer before parsing, so the parser starts at the beginning of
                    // the body.
                    mStream.Position = 0;
                    MultipartFormDataParser parser = ParserData(mStream, result);
                    if (result.Detail.Count == 0)
                    { 
                        obj = new FormDataObj();
                        obj.CellNo = cellNo;
                        // GetData returns "" for a missing field, so a form without "Method"
                        // reaches the wrong-method branch of the dispatchers.
                        obj.Method = GetData("Method", parser.Parameters);
                        obj.Stamp = GetData("Stamp", parser.Parameters);
                        obj.Id = GetData("Id", parser.Parameters);
                        obj.parser = parser;
                        obj.userObj = uInfo;

                        Log.WriteLog("CellNo: " + obj.CellNo);
                        Log.WriteLog("Method: " + obj.Method);
                        Log.WriteLog("Asset_ID: " + obj.userObj.Asset_ID);
                    }
                }
            }

            // Errors from any step (headers, user check or parsing) lead to the raw body being
            // kept on disk.
            if (result.Detail.Count > 0)
            {
                // Both values are needed because they form the saved file's name.
                if (!string.IsNullOrEmpty(cellNo) && !string.IsNullOrEmpty(methodName))
                {
                    mStream.Position = 0;
                    SaveLocalFile(cellNo, methodName, mStream);
                }
            }

            return obj;
        }
        /// <summary>
        /// On a parse exception the message is added to result and null is returned, so callers
        /// must check result.Detail before touching the parser.
        /// </summary>
        public static MultipartFormDataParser ParserData(Stream stream, Result result)
        {
            MultipartFormDataParser parser = null;
            try
            {
                parser = MultipartFormDataParser.Parse(stream);
            }
            catch (Exception exc)
            {
                result.Detail.Add(DataInfo.ERR_INPUT_DATA_PARSER + exc.Message);
            }

            return parser;
        }
        /// <summary>
        /// An absent header gives null; only an exception from the lookup adds errors, and it adds
        /// two lines: the message and the header name.
        /// </summary>
        private static String GetHeaderData(Result result, IncomingWebRequestContext webRequestContext, String name)
        {
            String msg = null;
            try
            {
                msg = webRequestContext.Headers[name];
            }
            catch (Exception e)
            {
                result.Detail.Add(DataInfo.ERR_GET_HEADER_DATA + e.Message);
                result.Detail.Add("Header Name: " + name);
            }
            return msg;
        }
        /// <summary>
        /// Scans every part without stopping at a match, so the last part with that name wins:
        /// parts Id=1 and Id=2 give "2". Names are compared case-sensitively, and "" is returned
        /// when nothing matches.
        /// </summary>
        public static String GetData(string name, IReadOnlyList<ParameterPart> parameters)
        {
            String mStr = "";
            int cnt = parameters.Count;
            for (int i = 0; i < cnt; i++)
            {
                ParameterPart mPp = parameters[i];

                if (name == mPp.Name)
                {
                    mStr = mPp.Data;
                }
            }

            return mStr;
        }
        /// <summary>
        /// Makes one Item per form parameter, in order, including the Method, Stamp and Id fields;
        /// a null or empty list gives an empty result. The result argument is not written to.
        /// </summary>
        public static List<Item> GetItems(Result result, IReadOnlyList<ParameterPart> parameters)
        {
            List<Item> items = new List<Item>();

            if (parameters != null)
            {
                if (parameters.Count > 0)
                {
                    int cnt = parameters.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        ParameterPart pp = parameters[i];

                        Item item = new Item();

                        item.Name = pp.Name;
                        item.Data = pp.Data;

                        items.Add(item);
                    }
                }
            }

            return items;
        }
        /// <summary>
        /// Returns one path for each file part, in order, even when that part's write failed; the
        /// failures are only recorded in result.
        /// </summary>
        public static List<string> WriterFiles(Result result, String path, IReadOnlyList<FilePart> files)
        {
            List<string> paths = new List<string>();

            if (files != null)
            {
                if (files.Count > 0)
                {
                    int cnt = files.Count;
                    for (int i = 0; i < cnt; i++)
                    {
                        FilePart part = files[i];

                        string tPath = WriterFile(result, path, part);

                        paths.Add(tPath);
                    }
                }
            }

            return paths;
        }
        public static string WriterFile(Result result, String path, FilePart part)
        {
            // Path.GetFileName keeps only the last segment of the client's file name, so
            // "a/b/c.jpg" is stored as "c.jpg" in the target folder; a null name is treated as "".
            string file = Path.Combine(path, Path.GetFileName(part.FileName ?? ""));
            string original = file;

            // Each suffix is added to the original name, not to the previous attempt: if "c.jpg"
            // and "c1.jpg" exist, the result is "c2.jpg".
            int n = 1;
            while (File.Exists(file))
            {
                file = AddSuffix(original, n.ToString());
                n++;
            }

            try
            {
                using (var tFile = new FileStream(file, FileMode.Create, FileAccess.Write))
                {
                    part.Data.CopyTo(tFile);
                }
            }
            catch (Exception e)
            {
                // A write error is recorded but the planned path is still returned.
                result.Detail.Add(DataInfo.ERR_FILE_WRITE + e.Message);
            }

            return file;
        }
        /// <summary>
        /// Puts the suffix between the name and its last extension: "dir\a.b.jpg" with "3" becomes
        /// "dir\a.b3.jpg".
        /// </summary>
        public static string AddSuffix(string filename, string suffix)
        {
            string fileNameOnly = Path.GetFileNameWithoutExtension(filename);
            string extension = Path.GetExtension(filename);
            string path = Path.GetDirectoryName(filename);
            string newFullPath = Path.Combine(path, fileNameOnly + suffix + extension);
            return newFullPath;
        }
        /// <summary>
        /// Copies the stream from its current position, so callers rewind it first.
        /// </summary>
        public static void SaveLocalFile(String cellNo, String methodName, Stream stream)
        {
            string mFile = GetLocalFileName(cellNo, methodName);
            WriteStream(mFile, stream);
        }
        private static void WriteStream(String mFile, Stream stream)
        {
            // The file is opened outside the try, so an error while opening it reaches the caller;
            // only errors during the copy are logged here.
            using (var tFile = new FileStream(mFile, FileMode.Create, FileAccess.Write))
            {
                try
                {
                    stream.CopyTo(tFile);
                }
                catch (Exception e)
                {
                    Log.WriteLog("Save Form Data into local file (" + mFile + ") error: " + e.Message);
                }
            }
        }
        /// <summary>
        /// Builds &lt;upload data path&gt;\yyyyMMdd\HH\&lt;method&gt;_&lt;cell&gt;.txt from local
        /// time with a 24-hour clock; for method UPL_FD_GPS_DATA and cell C1 the name is
        /// "UPL_FD_GPS_DATA_C1.txt", then "UPL_FD_GPS_DATA_C11.txt" if that file exists.
        /// </summary>
        private static String GetLocalFileName(String cellNo, String methodName)
        {
            String mFile = null;

            DateTime dt = DateTime.Now;

            String strYMD = dt.ToString("yyyyMMdd");
            String mHH = dt.ToString("HH");

            String mPath = SysInfo.instance.GetUploadDataFilePath() + "\\" + strYMD;
            CheckPath(mPath);
            mPath = Path.Combine(mPath, mHH);
            CheckPath(mPath);

            String fn = methodName + "_" + cellNo + ".txt";
            mFile = Path.Combine(mPath, Path.GetFileName(fn));
            String original = mFile;

            int n = 1;
            while (File.Exists(mFile))
            {
                mFile = AddSuffix(original, n.ToString());
                n++;
            }

            return mFile;
        }
        /// <summary>
        /// Errors are swallowed, so a folder that cannot be created only shows up when a file
        /// inside it is opened.
        /// </summary>
        private static void CheckPath(String mPath)
        {
            try
            {
                if (!Directory.Exists(mPath))
                {
                    Directory.CreateDirectory(mPath);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Works like GetFormDataObj, but the form is nested: the first uploaded file of the outer
        /// body is itself a multipart body, and it is parsed again. Method, Stamp, Id and the
        /// parser that handlers see all come from this inner body.
        /// </summary>
        public static FormDataObj GetMFormDataObj(IncomingWebRequestContext webRequestContext, Stream stream, Result result)
        {
            String cellNo = null;
            String methodName = null;
            BasicUserInfo uInfo = null;
            FormDataObj obj = null;

            MemoryStream mStream = new System.IO.MemoryStream();
            stream.CopyTo(mStream);
            mStream.Position = 0;

            if (webRequestContext.Headers.Count > 0)
            {
                cellNo = GetHeaderData(result, webRequestContext, "CellNo");
                methodName = GetHeaderData(result, webRequestContext, "MethodName");
                if (string.IsNullOrEmpty(cellNo))
                    result.Detail.Add(DataInfo.ERR_WRONG_HEADER_DATA);
            }
            else
            {
                result.Detail.Add(DataInfo.ERR_WRONG_HEADER_DATA);
            }
            if (result.Detail.Count == 0)
            {
                BasicUserPro uPro = new BasicUserPro();
                uPro.CheckUser(result, cellNo, out uInfo);
                if (result.Detail.Count == 0)
                {
                    mStream.Position = 0;
                    MultipartFormDataParser parser = ParserData(mStream, result);
                    if(result.Detail.Count == 0)
                    {
                        // An outer body without file parts is an error, and like the others it
                        // causes the raw body to be saved.
                        if(parser.Files.Count>0)
                        {
                            MultipartFormDataParser parser2 = ParserData(parser.Files[0].Data, result);
                            if(result.Detail.Count==0)
                            {
                                obj = new FormDataObj();
                                obj.CellNo = cellNo;
                                obj.Method = GetData("Method", parser2.Parameters);
                                obj.Stamp = GetData("Stamp", parser2.Parameters);
                                obj.Id = GetData("Id", parser2.Parameters);
                                obj.parser = parser2;
                                obj.userObj = uInfo;

                                Log.WriteLog("CellNo: " + obj.CellNo);
                                Log.WriteLog("Method: " + obj.Method);
                                Log.WriteLog("Asset_ID: " + obj.userObj.Asset_ID);
                            }
                        }
                        else
                            result.Detail.Add(DataInfo.ERR_NO_UPLOAD_FILE);
                    }
                }
            }

            if (result.Detail.Count > 0)
            {
                if (!string.IsNullOrEmpty(cellNo) && !string.IsNullOrEmpty(methodName))
                {
                    mStream.Position = 0;
                    SaveLocalFile(cellNo, methodName, mStream);
                }
            }

            return obj;
        }

    }
}
