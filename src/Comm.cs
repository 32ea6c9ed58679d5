/*
 * Static helpers shared by the request-handling code, grouped into small classes. Comm reads
 * request headers, turns multipart parameters into Item pairs and writes uploaded files under a
 * folder, numbering names that collide. DateTimeConvert moves between millisecond counts since
 * 1970 UTC, UTC values, server-local time and caller-supplied offsets. DbProcess runs ODBC queries
 * and commands and logs every failure through Log, which appends time-stamped lines to a
 * per-minute text file. Errors mostly travel as returned strings or entries in Result.Detail
 * rather than as exceptions, and Info builds the Result objects that carry them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Web;

using HttpMultipartParser;

namespace FrimsFormDataLib
{
    #region Comm

    /// <summary>
    /// Helpers for one multipart upload request; header lookup and file writing record failures in
    /// the caller's Result.Detail instead of throwing, so a caller can treat an empty Detail as
    /// success.
    /// </summary>
    public class Comm
    {
        /// <summary>
        /// Fixed target folder for the uploads FormDataPro writes; Comm.WriterFiles takes its
        /// folder as a parameter instead.
        /// </summary>
        public const string UP_FILE_PATH = @"C:\work\2023\doc\HTTPS";

        public static string TimeStamp()
        {
            // Fixed-width 20-digit stamp: 14 digits of local date and time, then six
            // fractional-second digits, so stamps from the same clock sort as strings in time
            // order.
            string strS = DateTime.Now.ToString("yyyyMMddHHmmssffffff");
            return strS;
        }

        /// <summary>
        /// Returns the header value, or null when the header is absent; an exception from the
        /// lookup adds two entries to result.Detail (the message, then the header name) and also
        /// yields null, so a null alone does not tell the two cases apart.
        /// </summary>
        public static string GetHeaderData(Result result, IncomingWebRequestContext webRequestContext, string name)
        {
            string outData = null;
            try
            {
                outData = webRequestContext.Headers[name];
            }
            catch (Exception ex)
            {
                result.Detail.Add("Get Header Data Error: " + ex.Message);
                result.Detail.Add("Header Name: " + name);
            }

            return outData;
        }

        /// <summary>
        /// Copies each multipart parameter's name and value into an Item, keeping the parser's
        /// order and any duplicate names; a null or empty list gives an empty list, never null.
        /// </summary>
        public static List<Item> GetItems(Result result, IReadOnlyList<ParameterPart> parameters)
        {
            var items = new List<Item>();
            if (parameters != null && parameters.Count > 0)
            {
                var scnt = parameters.Count;
                for (var i = 0; i < scnt; i++)
                {
                    ParameterPart parameter = parameters[i];
                    Item item = new Item();
                    item.Name = parameter.Name;
                    item.Data = parameter.Data;
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Writes every uploaded part into path and returns the full names actually written, in
        /// part order; a part whose write fails adds 'File Write Error' to result.Detail and is
        /// left out of the list, while later parts are still tried.
        /// </summary>
        public static List<string> WriterFiles(Result result, string path, IReadOnlyList<FilePart> files)
        {
            var lstFiles = new List<string>();
            if (files != null && files.Count > 0)
            {
                var scnt = files.Count;
                for (var i = 0; i < scnt; i++)
                {
                    FilePart file = files[i];
                    // Path.GetFileName keeps only the last segment of the client-supplied name, so
                    // directory parts inside it do not choose the target folder.
                    var filename = Path.Combine(path, Path.GetFileName(file.FileName));
                    var original = filename;
                    var ni = 1;
                    // Numbered names are always built from the original, not from the previous
                    // try: if a.txt and a1.txt both exist, the loop tests a.txt, a1.txt, then
                    // a2.txt and writes a2.txt.
                    while (File.Exists(filename))
                    {
                        filename = AddSuffix(original, ni.ToString() ?? "");
                        ni += 1;
                    }
                    try
                    {
                        // The using block closes the file before the next part is handled; the
                        // part's stream is copied from its current position.
                        using (FileStream dest = new FileStream(filename, FileMode.Create, FileAccess.Write))
                        {
                            file.Data.CopyTo(dest);

                            // Added only after CopyTo returns, so a name whose copy threw is not
                            // reported even though a partial file may already be on disk.
                            lstFiles.Add(filename);
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Detail.Add("File Write Error: " + ex.Message);
                    }
                }
            }

            return lstFiles;
        }

        private static string AddSuffix(string filename, string suffix)
        {
            var fpath = Path.GetDirectoryName(filename);
            var fnameWithoutEx = Path.GetFileNameWithoutExtension(filename);
            var Extension = Path.GetExtension(filename);
            return Path.Combine(fpath, fnameWithoutEx + suffix + Extension);
        }

        /// <summary>
        /// Doubles every single quote, double quote and closing square bracket, the way each is
        /// written inside a SQL literal or identifier delimited by that same character; a'b]c
        /// becomes a''b]]c. Null or empty input comes back as it is.
        /// </summary>
        public static string Escape(string strIn)
        {
            if (string.IsNullOrEmpty(strIn))
                return strIn;
            else
            {
                string sql = strIn;

                // Each check reads the untouched input; that gives the same result because each
                // Replace only adds its own character and cannot create one of the others.
                if (strIn.IndexOf("'") > -1)
                {
                    sql = sql.Replace("'", "''");
                }
                if (strIn.IndexOf("\"") > -1)
                {
                    sql = sql.Replace("\"", "\"\"");
                }
                if (strIn.IndexOf("]") > -1)
                {
                    sql = sql.Replace("]", "]]");
                }

                return sql;
            }
        }

    }
    #endregion

    #region ContentType

    /// <summary>
    /// Case-insensitive checks on the MIME top-level type; each lowercases the whole value and
    /// tests only its prefix, so anything after the slash is ignored.
    /// </summary>
    public class ContentType
    {
        ///<summary>
        ///Is Image Type
        ///</summary>
        ///<param name='type'>Content Type</param>
        public static bool IsImage(string type)
        {
            // 'IMAGE/PNG' and 'image/png; q=1' both pass, a bare 'image' without the slash fails,
            // and a null type throws NullReferenceException from ToLower.
            bool bolR = false;
            //first 6 chars are image/
            if (type.ToLower().StartsWith("image/"))
            {
                bolR = true;
            }

            return bolR;
        }

        ///<summary>
        ///Is Text Type
        ///</summary>
        ///<param name='type'>Content Type</param>
        public static bool IsText(string type)
        {
            // Same rule as IsImage with the text/ prefix: 'Text/Plain' is true, 'textual/x' is
            // false.
            bool bolR = false;
            //first 5 chars are text/
            if (type.ToLower().StartsWith("text/"))
            {
                bolR = true;
            }

            return bolR;
        }

        ///<summary>
        ///Is Application Type
        ///</summary>
        ///<param name='type'>Content Type</param>
        public static bool IsApplication(string type)
        {
            // Same rule with the application/ prefix, so 'Application/JSON' is true and a null
            // type throws.
            bool bolR = false;
            //first 12 chars are application/
            if (type.ToLower().StartsWith("application/"))
            {
                bolR = true;
            }

            return bolR;
        }


    }
    #endregion

    #region DateTimeConvert

    /// <summary>
    /// Conversions between DateTime values and signed millisecond counts since 1970-01-01 UTC, plus
    /// shifts into a zone given either as a millisecond offset or as a system time zone id; the
    /// offset-based methods read the server's current zone, so their results depend on the
    /// machine's zone setting.
    /// </summary>
    public class DateTimeConvert
    {
        /// <summary>
        /// Returns the server's standard UTC offset in milliseconds: during daylight saving one
        /// hour (3600000 ms) is taken off the current offset, so a zone at +10:00 in summer and
        /// +9:00 in winter gives 32400000 either way.
        /// </summary>
        public static long GetLocalOffset()
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            DateTime now = DateTime.Now;
            TimeSpan offset = zone.GetUtcOffset(now);
            long offsetMs = (long)offset.TotalMilliseconds;
            if (zone.IsDaylightSavingTime(now))
            {
                offsetMs -= 3600000L;
            }

            return offsetMs;
        }

        /// <summary>
        /// Reads the count as server-local time, then moves it by zoneMS minus the server's
        /// standard offset. With javaMS 0, a server at +9:00 (32400000) and zoneMS -18000000, local
        /// time is 09:00 and diff is -50400000, giving 19:00 on the previous day.
        /// </summary>
        public static DateTime GetDateTime(long javaMS, long zoneMS)
        {
            long localOffset = GetLocalOffset();
            DateTime localTime = ConvertJavaMiliSecondToLocalDateTime(javaMS);
            long diff = zoneMS - localOffset;
            DateTime zoneTime = localTime.AddMilliseconds(diff);
            return zoneTime;
        }

        public static DateTime ConvertJavaMiliSecondToLocalDateTime(long javaMS)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Multiplying by 10000 turns milliseconds into ticks (10,000 per ms), so 1500 ms
            // becomes 15,000,000 ticks; negative counts give times before 1970.
            DateTime utcTime = epoch.Add(new TimeSpan(javaMS * 10000L)).ToUniversalTime();
            // ToLocalTime applies the server zone's offset for that instant, daylight saving
            // included.
            return utcTime.ToLocalTime();
        }

        /// <summary>
        /// Same tick arithmetic but stops at UTC, so the result has DateTimeKind.Utc and does not
        /// depend on the server zone.
        /// </summary>
        public static DateTime ConvertJavaMiliSecondToUtcDateTime(long javaMS)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime utcTime = epoch.Add(new TimeSpan(javaMS * 10000L)).ToUniversalTime();
            return utcTime;
        }

        /// <summary>
        /// dt is first made UTC (a Local or Unspecified value is treated as server-local, a Utc
        /// value is kept), then the tick gap to the epoch becomes milliseconds, truncated toward
        /// zero so sub-millisecond ticks are dropped.
        /// </summary>
        public static long ConvertDateTimeToJavaMiliSecond(DateTime dt)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            DateTime utcTime = dt.ToUniversalTime();
            TimeSpan span = new TimeSpan(utcTime.Ticks - epoch.Ticks);
            return (long)span.TotalMilliseconds;
        }

        /// <summary>
        /// Uses dt's ticks as they are and ignores its Kind, so the caller must already hold UTC; a
        /// local value yields a count off by the server's offset.
        /// </summary>
        public static long ConvertUtcDateTimeToJavaMiliSecond(DateTime dt)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan span = new TimeSpan(dt.Ticks - epoch.Ticks);
            return (long)span.TotalMilliseconds;
        }

        /// <summary>
        /// Adds the server zone's UTC offset to utcDt, looking the offset up at the converted local
        /// time so dates inside daylight saving get the summer offset. AddMilliseconds keeps
        /// utcDt's Kind, so a Utc-kind input comes back still marked Utc while holding local wall
        /// time.
        /// </summary>
        public static DateTime ConvertUtcDateTimeToServerLocalTime(DateTime utcDt)
        {
            TimeZone zone = TimeZone.CurrentTimeZone;
            DateTime local = zone.ToLocalTime(utcDt);
            TimeSpan offset = zone.GetUtcOffset(local);
            long offsetMs = (long)offset.TotalMilliseconds;

            DateTime serverTime = utcDt.AddMilliseconds(offsetMs);
            return serverTime;
        }

        /// <summary>
        /// The server offset added by ConvertUtcDateTimeToServerLocalTime is taken back out, so the
        /// net effect is utcDt moved by lngLclZone: for 12:00 UTC on a +9:00 server with lngLclZone
        /// -18000000, serverTime is 21:00, diff is -50400000 and the result is 07:00.
        /// </summary>
        public static DateTime ConvertUtcDateTimeToLocalTime(DateTime utcDt, long lngLclZone)
        {
            DateTime serverTime = ConvertUtcDateTimeToServerLocalTime(utcDt);
            TimeZone zone = TimeZone.CurrentTimeZone;
            TimeSpan offset = zone.GetUtcOffset(zone.ToLocalTime(utcDt));
            long offsetMs = (long)offset.TotalMilliseconds;
            long diff = lngLclZone - offsetMs;
            return serverTime.AddMilliseconds(diff);
        }

        /// <summary>
        /// An unknown zoneID throws TimeZoneNotFoundException; ConvertTimeFromUtc throws
        /// ArgumentException for a Local-kind utcDt and takes an Unspecified one as UTC.
        /// </summary>
        public static DateTime GetLocalDateTimeFromUtc(DateTime utcDt, string zoneID)
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(zoneID);
            DateTime localTime = TimeZoneInfo.ConvertTimeFromUtc(utcDt, zone);
            return localTime;
        }

        /// <summary>
        /// ConvertTimeToUtc throws ArgumentException when localDt's Kind does not match the zone or
        /// when it falls in a daylight-saving gap that never appears on the clock.
        /// </summary>
        public static DateTime GetUtcDateTimeFromLocal(DateTime localDt, string zoneID)
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById(zoneID);
            DateTime utcTime = TimeZoneInfo.ConvertTimeToUtc(localDt, zone);
            return utcTime;
        }
    }
    #endregion

    #region DbProcess

    /// <summary>
    /// ODBC helpers that return null on success or a short message on failure and write the details
    /// to Log. The overloads taking a connection string open and dispose their own connection;
    /// those taking an OdbcConnection use it as given and leave opening and closing to the caller.
    /// </summary>
    public class DbProcess
    {
        //Here, we can realize operations on different database by ODBC controller
        public string GetData(string connString, string mSql, out System.Data.DataTable mDataTable)
        {
            // On a failed open the method returns at once with mDataTable still null; on a failed
            // query mDataTable may be null or partly loaded, so callers must check the returned
            // message before using the table.
            string returnMessage = null;
            mDataTable = null;

            Log.WriteLog("Get Data From DB: start");
            // The using block disposes the connection on every exit, including the early return
            // after a failed open.
            using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                    Log.WriteLog("Database Connection Error.");
                    // HideSecret masks password values before the connection string reaches the
                    // log file.
                    Log.WriteLog("Connection String: " + HideSecret(connString));

                    returnMessage = "Database Connection Error.";
                    // This early return skips the closing 'end' log line, so a 'start' entry with
                    // no 'end' after it marks a connection failure.
                    return returnMessage;
                }

                System.Data.Odbc.OdbcCommand mCmd = null;
                System.Data.Odbc.OdbcDataReader mReader = null;
                try
                {
                    mCmd = new System.Data.Odbc.OdbcCommand();
                    mCmd.Connection = conn;
                    mCmd.CommandText = mSql;
                    // ExecuteReader runs the whole statement text, and DataTable.Load reads every
                    // row into memory before the reader is closed in the finally block.
                    mReader = mCmd.ExecuteReader();
                    mDataTable = new System.Data.DataTable();
                    mDataTable.Load(mReader);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Database Set Data Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(mSql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);

                    returnMessage = "Database Set Data Operation Error.";
                }
                finally
                {
                    if (mReader != null)
                    {
                        // Close and Dispose errors are swallowed so they cannot replace the
                        // query's outcome or stop the command from being disposed.
                        try
                        {
                            mReader.Close();
                            mReader.Dispose();
                        }
                        catch
                        {

                        }
                    }

                    if (mCmd != null)
                        mCmd.Dispose();
                }
            }

            Log.WriteLog("Get Data From DB: end");
            return returnMessage;
        }

        public string GetDataCount(System.Data.Odbc.OdbcConnection conn, string mSql, out int cnt)
        {
            // Counts rows by loading every one into a DataTable, so a query such as SELECT
            // COUNT(*) reports 1, not the count it selects. cnt stays 0 on failure; conn must
            // already be open and is left open.
            string returnMessage = null;

            cnt = 0;
            System.Data.Odbc.OdbcCommand mCmd = null;
            System.Data.Odbc.OdbcDataReader mReader = null;
            try
            {
                mCmd = new System.Data.Odbc.OdbcCommand();
                mCmd.Connection = conn;
                mCmd.CommandText = mSql;
                mReader = mCmd.ExecuteReader();
                System.Data.DataTable mDT = new System.Data.DataTable();
                mDT.Load(mReader);
                cnt = mDT.Rows.Count;
            }
            catch (Exception ex)
            {
                Log.WriteLog("Database Get Data Operation Error.");
                Log.WriteLog("SQL: ");
                Log.WriteLog(mSql);
                Log.WriteLog("Error: ");
                Log.WriteLog(ex.Message);

                returnMessage = "Database Get Data Operation Error.";
            }
            finally
            {
                if (mReader != null)
                {
                    try
                    {
                        mReader.Close();
                        mReader.Dispose();
                    }
                    catch
                    {

                    }
                }

                if (mCmd != null)
                    mCmd.Dispose();
            }

            return returnMessage;
        }

        public string SetData(string connString, string sql)
        {
            // Runs one non-query statement on its own connection; the affected-row count is
            // discarded, so an UPDATE that matches no rows still returns null.
            string returnMessage = null;
            Log.WriteLog("Set Data to DB: start");

            using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception)
                {
                    Log.WriteLog("Database Connection Error.");
                    Log.WriteLog("Connection String: " + HideSecret(connString));

                    returnMessage = "Database Connection Error.";
                    return returnMessage;
                }

                System.Data.Odbc.OdbcCommand cmd = null;

                try
                {
                    cmd = new System.Data.Odbc.OdbcCommand(sql, conn);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Database Set Data Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);

                    returnMessage = "Database Set Data Operation Error.";
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            Log.WriteLog("Set Data to DB: end");
            return returnMessage;
        }

        public string SetData(string connString, string sql, out long id)
        {
            // Runs sql with ExecuteScalar and converts the first column of the first row to id
            // through Utilities.GetLong, so the statement has to return the wanted key as its
            // first value. id stays 0 when the open or the command fails.
            Log.WriteLog("Set Data to DB: start");

            id = 0;
            string returnMessage = null;
            using (System.Data.Odbc.OdbcConnection conn = new System.Data.Odbc.OdbcConnection(connString))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    returnMessage = ex.Message;
                    Log.WriteLog("Database Connection Error.");
                    Log.WriteLog("Connection String: " + HideSecret(connString));

                    returnMessage = "Database Connection Error.";
                    return returnMessage;
                }

                System.Data.Odbc.OdbcCommand cmd = null;
                try
                {
                    cmd = new System.Data.Odbc.OdbcCommand(sql, conn);
                    object o = cmd.ExecuteScalar();

                    id = Utilities.GetLong(o);
                }
                catch (Exception ex)
                {
                    Log.WriteLog("Database Set Data Operation Error.");
                    Log.WriteLog("SQL: ");
                    Log.WriteLog(sql);
                    Log.WriteLog("Error: ");
                    Log.WriteLog(ex.Message);

                    returnMessage = "Database Set Data Operation Error.";
                }
                finally
                {
                    if (cmd != null)
                        cmd.Dispose();
                }
            }

            Log.WriteLog("Set Data to DB: end");

            return returnMessage;
        }

        public string SetData(System.Data.Odbc.OdbcConnection conn, string sql)
        {
            // Same as the first SetData but on the caller's connection, which must already be open
            // and is not closed here, so one connection can serve several statements.
            Log.WriteLog("Set Data to DB: start");

            string returnMessage = null;

            System.Data.Odbc.OdbcCommand cmd = null;
            try
            {
                cmd = new System.Data.Odbc.OdbcCommand(sql, conn);
                cmd.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                Log.WriteLog("Database Set Data Operation Error.");
                Log.WriteLog("SQL: ");
                Log.WriteLog(sql);
                Log.WriteLog("Error: ");
                Log.WriteLog(ex.Message);

                returnMessage = "Database Set Data Operation Error.";
            }
            finally
            {
                if (cmd != null)
                    cmd.Dispose();
            }

            Log.WriteLog("Set Data to DB: end");
            return returnMessage;
        }

        /// <summary>
        /// Parses the connection string and replaces the PWD and Password values with asterisks; if
        /// parsing throws, an empty string is returned so nothing of an unparseable string is
        /// logged.
        /// </summary>
        private static string HideSecret(string connString)
        {
            var builder = new System.Data.Odbc.OdbcConnectionStringBuilder();
            try
            {
                builder.ConnectionString = connString;
                if (builder.ContainsKey("PWD"))
                    builder["PWD"] = "*****";
                if (builder.ContainsKey("Password"))
                    builder["Password"] = "*****";
            }
            catch
            {
                return string.Empty;
            }

            return builder.ConnectionString;
        }
    }
    #endregion

    #region Info

    /// <summary>
    /// Shared settings, status texts and Result builders; the static fields are shared by every
    /// caller in the process, and db_con is read from the db_con app setting once, during type
    /// initialization, falling back to a built-in string only when the setting is missing.
    /// </summary>
    internal class Info
    {
        public static string msg = null;
        public static string db_con = System.Configuration.ConfigurationManager.AppSettings["db_con"] ?? "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>;";
        public static string AS400_CON = "Driver={iSeries Access ODBC DRIVER};System=203.0.113.10;DSN=AS400;UID=USER_A;PWD=<password>;Protocol=TCPIP";

        public static string LOG_TEXT_FILE = "LOG_HST_TEXT";
        public static string DOC_IMG_FILE = "DOC_IMG_FILE";
        public static string ORD_IMG_FILE = "ORD_IMG_FILE";
        public static string ORD_DATA_FILE = "ORD_DATA_FILE";
        public static string LOC_HST_FILE = "LOC_HST_FILE";

        public static string DAILYLOG_DATA = "DLY_LOG_JSON";
        public static string INSPECT_DATA = "ISP_DATA_JSON";
        public static string EXTRA_SRV_DATA = "EXT_SRV_JSON";

        /// <summary>
        /// GetResult and FormDataPro set Result.Title to OK or ERR.
        /// </summary>
        public const string OK = "OK";
        public const string ERR = "Error";
        public const string EMPTY = "EMPTY";
        public const string FINISH = "FINISH";

        public const string REGISTER_DATA_INVALID = "Invalid Register Data";
        public const string REGISTER_PSWD_INVALID = "Invalid Register Password Data";
        public const string REGISTER_EMAIL_INVALID = "Invalid Register Email Data";
        public const string REGISTER_PHONE_INVALID = "Invalid Register Phone Data";

        public const string REGISTER_SUCCESSFUL = "Register Successful";
        public const string REGISTER_FAILED = "Register Failed";

        public const string LOGIN_SUCCESSFUL = "Log in Successful";
        public const string LOGIN_FAILED = "Log in Failed";
        public const string SAME_USER_EXIST = "Same User is existing";

        public const string INVALID_DATA = "Invalid Data";
        public const string INVALID_TYPE = "Invalid Type";

        public const string KEY_EXPIRED = "Key Expired";
        public const string KEY_INVALID = "Key Invalid";

        public const string TOKEN_EXPIRED = "Token Expired";
        public const string TOKEN_INVALID = "Token Invalid";

        public const string USER_DATA_INVALID = "User data is invalid";
        public const string USER_NOT_EXIST = "User is not existing";

        public const string DB_OPEN_ERR = "Database open error";
        public const string DB_PRO_ERR = "Database operation error";
        public const string DB_NO_DATA = "No data matching the selected condition";

        public const string FILE_PRO_ERROR = "File Process Error";
        public const string MSG_IMG_SAVE_ERR = "Image File cannot uploaded.";
        public const string MSG_USER_PSWD_NO_EXIST = "The user is not existing.";
        public const string MSG_ADMIN_DATA_NO_CORRECT = "You don't have the authority to open this function!";
        public const string MSG_LOGIN_DATA_NO_CORRECT = "The login data is not correct!";
        public const string MSG_DATA_FORMAT_NO_CORRECT = "The data format is not correct!";

        public const string MSG_INVALID_PIN = "Invalid PIN for the frims system!";
        public const string MSG_INVALID_DATA = "Invalid Updated Data for the frims system!";

        public const string MSG_TOKEN_NO_EXIST = "The token is not existing.";
        public const string MSG_TOEKN_NO_CORRECT = "The Token is not correct!";
        public const string MSG_USER_NO_EXIST = "The user is not existing.";
        public const string MSG_USER_INVALID = "The user's password is Invalid.";

        public const string MSG_LOCATION_NO_CORRECT = "The location data is not correct!";
        public const string MSG_MSG_NO_CORRECT = "The message data structure is not correct!";
        public const string MSG_ORDER_NO_CORRECT = "The order update data structure is not correct!";

        public const string db_frims = "Driver={SQL Server};Server=frims-data.example;Database=Brims;UID=sa;PWD=<password>;";
        public const string dbi_1 = "Driver={iSeries Access ODBC DRIVER};System=203.0.113.10;DSN=AS400;UID=USER_A;PWD=<password>;Protocol=TCPIP";
        public const string dbi_2 = "Driver={iSeries Access ODBC DRIVER};System=203.0.113.10;DSN=AS400;UID=USER_B;PWD=<password>;Protocol=TCPIP";

        /// <summary>
        /// A null or empty mErr means success: Title becomes OK and Detail holds outData, even when
        /// it is null; otherwise Title is Error and Detail holds only mErr.
        /// </summary>
        public static Result GetResult(string mErr, string outData)
        {
            Result result = new Result();
            if (string.IsNullOrEmpty(mErr))
            {
                result.Title = OK;
                result.Detail.Add(outData);
            }
            else
            {
                result.Title = ERR;
                result.Detail.Add(mErr);
            }

            return result;
        }

        /// <summary>
        /// Treats list as collected error messages: an empty list gives Title OK with the single
        /// detail 'OK', otherwise Title is Error with every message in order. A null list throws
        /// NullReferenceException.
        /// </summary>
        public static Result GetResult(List<string> list)
        {
            Result result = new Result();
            if (list.Count == 0)
            {
                result.Title = OK;
                result.Detail.Add(OK);
            }
            else
            {
                result.Title = ERR;
                foreach (string s in list)
                    result.Detail.Add(s);
            }

            return result;
        }

    }
    #endregion

    /// <summary>
    /// Name and value pair copied from one multipart form parameter by GetItems.
    /// </summary>
    public class Item
    {
        /// <summary> 
        /// Gets or sets the name. 
        /// </summary>
        /// <value>The name.</value> 
        public string Name { get; set; }

        /// <summary>  
        /// Gets or sets the data.
        /// </summary> 
        /// <value>The data.</value> 
        public string Data { get; set; }
    }

    #region Json
    /// <summary>
    /// Wrappers over JavaScriptSerializer that create a new serializer with default settings on
    /// every call, so the serializer's default limits apply each time.
    /// </summary>
    public class Json
    {
        public static T Deserialize<T>(string input)
        {
            System.Web.Script.Serialization.JavaScriptSerializer json = new System.Web.Script.Serialization.JavaScriptSerializer();
            T deObj = json.Deserialize<T>(input);
            return deObj;
        }

        /// <summary>
        /// Deserializes each string on its own, so every element must be a complete JSON value for
        /// T; the output keeps the input's order and count.
        /// </summary>
        public static List<T> GetList<T>(List<string> input)
        {
            List<T> top = new List<T>();
            foreach (string s in input)
            {
                T deObj = Deserialize<T>(s);
                top.Add(deObj);
            }

            return top;
        }

        /// <summary>
        /// Expects a single JSON array text and deserializes the whole List&lt;T&gt; in one pass.
        /// </summary>
        public static List<T> GetList<T>(string input)
        {
            System.Web.Script.Serialization.JavaScriptSerializer json = new System.Web.Script.Serialization.JavaScriptSerializer();

            List<T> deObj = json.Deserialize<List<T>>(input);
            return deObj;
        }

        public static string Serialize(object obj)
        {
            System.Web.Script.Serialization.JavaScriptSerializer json = new System.Web.Script.Serialization.JavaScriptSerializer();
            string s = json.Serialize(obj);
            return s;
        }

        /// <summary>
        /// Builds the array text from each element's own serialization: s.Length &gt; 1 turns true
        /// once anything follows '[', so commas go only between elements. A list holding 1 and 2
        /// gives [1,2]; an empty list gives [].
        /// </summary>
        public static string Serialize<T>(List<T> list)
        {
            System.Web.Script.Serialization.JavaScriptSerializer json = new System.Web.Script.Serialization.JavaScriptSerializer();

            string s = "[";
            foreach (T l in list)
            {
                object o = l;
                if (s.Length > 1)
                    s += ",";
                s += json.Serialize(o);
            }
            s += "]";

            return s;
        }
    }
    #endregion





    #region Log

    /// <summary>
    /// Appends time-stamped lines to files laid out as &lt;log
    /// root&gt;\year\month\day\yyyyMMdd_HHmm.txt, so each minute starts a new file. Each write
    /// opens the file, adds one line and closes it, and returns null or an error message.
    /// </summary>
    public class Log
    {
        public const String DOUBLE_DASHED_LINE = @"=========================================================================================";
        /// <summary>
        /// The root comes from Utilities.GetLogPath; month and day are formatted without zero
        /// padding, so month 3 and day 5 give ...\3\5, not ...\03\05.
        /// </summary>
        public static string GetLogFullPath()
        {
            System.DateTime t = DateTime.Now;

            string path = Utilities.GetLogPath();

            // example : C:/Log/2008/11/07
            string fullPath = String.Format(path + @"\{0}\{1}\{2}", t.Year, t.Month, t.Day);

            return fullPath;
        }

        /// <summary>
        /// mError is set from Utilities.CheckPath and is non-null when the folder check fails; the
        /// file name is built either way, so callers must test mError first, as the Write methods
        /// do.
        /// </summary>
        public static string GetLogFileName(ref string mError)
        {
            System.DateTime t = DateTime.Now;

            mError = null;

            string fullPath = Log.GetLogFullPath();

            //Check the path if it exists.
            mError = Utilities.CheckPath(fullPath);
            //example : C:/Log/2008/11/07/20081107_0337.txt
            string fileName = Path.Combine(fullPath, t.ToString("yyyyMMdd_HHmm") + ".txt");

            return fileName;
        }

        /// <summary>
        /// Returns null when the line was written, otherwise the folder or file error text; write
        /// failures come back as text, not exceptions, which lets DbProcess log without checking
        /// the result.
        /// </summary>
        public static string WriteLog(string message)
        {
            string mError = null;
            string logFile = Log.GetLogFileName(ref mError);
            if (mError != null)
                return mError;

            mError = Log.Write(logFile, message);
            return mError;
        }

        /// <summary>
        /// The line still gets Write's timestamp prefix, so it holds the time and the separator
        /// only.
        /// </summary>
        public static string WriteEmptyLine()
        {
            string mError = null;
            string logFile = Log.GetLogFileName(ref mError);
            if (mError != null)
                return mError;

            mError = Log.Write(logFile, string.Empty);
            return mError;
        }

        /// <summary>
        /// The dashed line also gets the timestamp prefix from Write.
        /// </summary>
        public static string WriteDashedLine()
        {
            string mError = null;
            string logFile = Log.GetLogFileName(ref mError);
            if (mError != null)
                return mError;

            mError = Log.Write(logFile, DOUBLE_DASHED_LINE);
            return mError;
        }

        /// <summary>
        /// Appends to an existing file or creates a new one, prefixing the message with local time
        /// to the second and ' - '. An IO exception, such as one raised when another process holds
        /// the file, is returned as its message; the finally block closes the writer, which flushes
        /// it, on every path.
        /// </summary>
        private static string Write(string filename, string message)
        {
            //default
            string mError = null;

            StreamWriter writer = null;
            try
            {
                if (File.Exists(filename))
                {
                    writer = System.IO.File.AppendText(filename);
                }
                else
                {
                    writer = new StreamWriter(filename);
                }

                var nowTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string msg = nowTime + " - " + message;
                writer.Flush();
                writer.WriteLine(msg);

            }
            catch (Exception e)
            {
                mError = e.Message;
            }
            finally
            {
                if (writer != null)
                    writer.Close();

            }
            return mError;
        }
    }
    #endregion

}
