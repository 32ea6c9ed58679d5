/*
 * Receives one pickup scan as JSON from a client identified by cell number, checks the user, and
 * stores the scan in Brims.dbo.OrderPickupScan, keyed by order number. SaveOrderPickupScanPro
 * opens a single ODBC connection and reads any existing row for the order. It then inserts a new
 * row or updates the existing one, depending on how far apart the scan times are. The insert and
 * update helpers run on that same open connection. Errors travel upward as strings, where null
 * means success. UploadOrdPickupScanData turns the final string into a Result through
 * Info.GetResult.
 */
using System;
using System.Data;
using System.Data.Odbc;

namespace FrimsFormDataLib.model
{
    /// <summary>
    /// JSON shape of one scan; each field maps to one OrderPickupScan column in the insert and
    /// update statements.
    /// </summary>
    public class OrdPickupScanObject
    {
        public long AssetId;
        public long OrderId;
        public int OrdNo;
        public int OrdPcs;
        public int OrdWt;
        public int OrdSkid;
        public int DesTrm;
        public string DesTrmRrv;
        public string DesCity;
        public string Shipper;
        public string Consignee;
        public int Collect;
        /// <summary>
        /// Compared in SaveOrderPickupScanPro against the stored OPS_ScanTime using a threshold of
        /// 180000 in the same units.
        /// </summary>
        public long ScanTime;
        /// <summary>
        /// OrdDate and OrdTime are written as given into OPS_yyyymmdd and OPS_hhmmss; they are not
        /// taken from the server clock.
        /// </summary>
        public int OrdDate;
        public int OrdTime;
        public string Updated;
        public string UpTime;
        public string Note;
    }

    public class OrdPickupScanPro
    {
        /// <summary>
        /// Filled through the out parameter of CheckUser during UploadOrdPickupScanData.
        /// </summary>
        private FrimsFormDataLib.frims.BasicUserInfo userObj;

        public Result UploadOrdPickupScanData(string cellno, string data)
        {
            Result result = new Result();
            // Empty input returns at once with one Detail message; no user check or save is
            // attempted.
            if (string.IsNullOrEmpty(data))
            {
                result.Detail.Add("Input Data is null or empty.");
            }
            else
            {
                FrimsFormDataLib.frims.BasicUserPro userPro = new FrimsFormDataLib.frims.BasicUserPro();
                // CheckUser signals rejection by adding entries to result.Detail, so any entry at
                // all stops the save.
                userPro.CheckUser(result, cellno, out userObj);
                if (result.Detail.Count > 0)
                {
                    return result;
                }

                string strReturn = null;
                string strResult = "OK";
                // Deserialization errors and anything thrown while saving are turned into an error
                // string, so a Result is still returned.
                try
                {
                    OrdPickupScanObject obj = Json.Deserialize<OrdPickupScanObject>(data);
                    strReturn = SaveOrderPickupScanPro(obj);
                }
                catch(Exception ex)
                {
                    strReturn = "OrderPickupScan Error: " + ex.Message;
                }
                // strReturn is null on success; Info.GetResult builds a new Result from it and the
                // "OK" text, replacing the one used for the user check.
                result = Info.GetResult(strReturn, strResult);
            }
            return result;
        }

        public string SaveOrderPickupScanPro(OrdPickupScanObject obj)
        {
            string response = null;
            // The using block closes the connection on every exit, including the early return
            // after a failed Open.
            using (OdbcConnection conn = new OdbcConnection(Info.db_con))
            {
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    response = ex.Message;
                    // The exception text is kept in response, but only this fixed message reaches
                    // the caller.
                    return "FRIMS Database Connection Error.";
                }

                OdbcCommand command = null;
                OdbcDataReader reader = null;
                try
                {
                    // OrdNo is an int, so the concatenated text is only digits with an optional
                    // minus sign. Only OPS_ScanTime of the first matching row is read.
                    string strSql = ("SELECT * FROM Brims.dbo.OrderPickupScan WHERE OPS_OrderNo='" + obj.OrdNo.ToString() + "'");
                    command = new OdbcCommand(strSql, conn);
                    reader = command.ExecuteReader();
                    DataTable dt = new DataTable();
                    dt.Load(reader);
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        long dbTime = 0;
                        try
                        {
                            // An empty or non-numeric stored time leaves dbTime at 0, so the
                            // difference equals the incoming ScanTime.
                            dbTime = Convert.ToInt64(dt.Rows[0]["OPS_ScanTime"].ToString());
                        }
                        catch { }
                        // Example: stored 1000000 and incoming 1100000 gives 100000, below 180000,
                        // so the row is updated. Incoming 1200000 gives 200000, nothing is
                        // written, and response stays null, which is reported as success. An older
                        // incoming time gives a negative difference and also updates.
                        long iTimeDif = obj.ScanTime - dbTime;
                        if (iTimeDif < 180000L) response = UpdateOrderPickupScanPro(conn, obj);
                    }
                    else
                    {
                        // Errors from the insert or update are returned as strings and passed
                        // back up from here.
                        response = InsertOrderPickupScanPro(conn, obj);
                    }
                }
                catch (Exception ex)
                {
                    // The insert and update helpers catch their own errors, so this mainly covers
                    // the SELECT and the DataTable load.
                    response = "Error for FRIMS Database Get Data Operation.";
                }
                finally
                {
                    // The reader is closed before the command is disposed; the connection itself
                    // is closed by the using block.
                    if (reader != null) reader.Close();
                    if (command != null) command.Dispose();
                }
            }
            return response;
        }

        /// <summary>
        /// Returns null on success or a fixed error text. It uses the caller's open connection and
        /// leaves it open.
        /// </summary>
        public string InsertOrderPickupScanPro(OdbcConnection conn, OrdPickupScanObject obj)
        {
            string response = null;
            OdbcCommand command = null;
            try
            {
                DateTime today = System.DateTime.Now;
                string sDate = today.ToString("yyyyMMdd");
                string sTime = today.ToString("HHmmss");

                // ODBC binds ? markers by position, so parameters must be added in exactly the
                // column order listed; the @ names are labels only.
                command = new OdbcCommand("INSERT INTO Brims.dbo.OrderPickupScan (OPS_AssetId,OPS_OrderId,OPS_OrderNo,OPS_Pcs,OPS_Wt,OPS_Skid,OPS_DesTerminal,OPS_DesPrv,OPS_DesCity,OPS_Shipper,OPS_Consignee,OPS_Collect,OPS_ScanTime,OPS_yyyymmdd,OPS_hhmmss,OPS_Note) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)", conn);
                command.Parameters.Add("@OPS_AssetId", OdbcType.BigInt).Value = obj.AssetId;
                command.Parameters.Add("@OPS_OrderId", OdbcType.BigInt).Value = obj.OrderId;

                command.Parameters.Add("@OPS_OrderNo", OdbcType.Int).Value = obj.OrdNo;
                command.Parameters.Add("@OPS_Pcs", OdbcType.Int).Value = obj.OrdPcs;
                command.Parameters.Add("@OPS_Wt", OdbcType.Int).Value = obj.OrdWt;
                command.Parameters.Add("@OPS_Skid", OdbcType.Int).Value = obj.OrdSkid;
                command.Parameters.Add("@OPS_DesTerminal", OdbcType.Int).Value = obj.DesTrm;
                // The sizes given (2, 20, 30, 30, 50) set the declared VarChar length of each text
                // parameter.
                command.Parameters.Add("@OPS_DesPrv", OdbcType.VarChar, 2).Value = obj.DesTrmRrv;
                command.Parameters.Add("@OPS_DesCity", OdbcType.VarChar, 20).Value = obj.DesCity;
                command.Parameters.Add("@OPS_Shipper", OdbcType.VarChar, 30).Value = obj.Shipper;
                command.Parameters.Add("@OPS_Consignee", OdbcType.VarChar, 30).Value = obj.Consignee;
                command.Parameters.Add("@OPS_Collect", OdbcType.Int).Value = obj.Collect;
                command.Parameters.Add("@OPS_ScanTime", OdbcType.BigInt).Value = obj.ScanTime;
                command.Parameters.Add("@OPS_yyyymmdd", OdbcType.Int).Value = obj.OrdDate;
                command.Parameters.Add("@OPS_hhmmss", OdbcType.Int).Value = obj.OrdTime;
                command.Parameters.Add("@OPS_Note", OdbcType.VarChar, 50).Value = obj.Note;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The exception message is discarded; callers see only this fixed text.
                response = "Error for saving Order Pickup Scan Data into FRIMS Database.";
            }
            finally
            {
                if (command != null) command.Dispose();
            }
            return response;
        }

        /// <summary>
        /// Rewrites every column of the rows matching the order number; returns null on success or
        /// a fixed error text.
        /// </summary>
        public string UpdateOrderPickupScanPro(OdbcConnection conn, OrdPickupScanObject obj)
        {
            string response = null;
            OdbcCommand command = null;
            try
            {
                DateTime today = System.DateTime.Now;
                string sDate = today.ToString("yyyyMMdd");
                string sTime = today.ToString("HHmmss");

                // OPS_OrderNo is not in the SET list because its ? is the last marker, in the
                // WHERE clause.
                command = new OdbcCommand("UPDATE Brims.dbo.OrderPickupScan SET OPS_AssetId=?,OPS_OrderId=?,OPS_Pcs=?,OPS_Wt=?,OPS_Skid=?,OPS_DesTerminal=?,OPS_DesPrv=?,OPS_DesCity=?,OPS_Shipper=?,OPS_Consignee=?,OPS_Collect=?,OPS_ScanTime=?,OPS_yyyymmdd=?,OPS_hhmmss=?,OPS_Note=?,OPS_Updated=? WHERE OPS_OrderNo=?", conn);
                command.Parameters.Add("@OPS_AssetId", OdbcType.BigInt).Value = obj.AssetId;
                command.Parameters.Add("@OPS_OrderId", OdbcType.BigInt).Value = obj.OrderId;

                command.Parameters.Add("@OPS_Pcs", OdbcType.Int).Value = obj.OrdPcs;
                command.Parameters.Add("@OPS_Wt", OdbcType.Int).Value = obj.OrdWt;
                command.Parameters.Add("@OPS_Skid", OdbcType.Int).Value = obj.OrdSkid;
                command.Parameters.Add("@OPS_DesTerminal", OdbcType.Int).Value = obj.DesTrm;
                command.Parameters.Add("@OPS_DesPrv", OdbcType.VarChar, 2).Value = obj.DesTrmRrv;
                command.Parameters.Add("@OPS_DesCity", OdbcType.VarChar, 20).Value = obj.DesCity;
                command.Parameters.Add("@OPS_Shipper", OdbcType.VarChar, 30).Value = obj.Shipper;
                command.Parameters.Add("@OPS_Consignee", OdbcType.VarChar, 30).Value = obj.Consignee;
                command.Parameters.Add("@OPS_Collect", OdbcType.Int).Value = obj.Collect;
                command.Parameters.Add("@OPS_ScanTime", OdbcType.BigInt).Value = obj.ScanTime;
                command.Parameters.Add("@OPS_yyyymmdd", OdbcType.Int).Value = obj.OrdDate;
                command.Parameters.Add("@OPS_hhmmss", OdbcType.Int).Value = obj.OrdTime;
                command.Parameters.Add("@OPS_Note", OdbcType.VarChar, 50).Value = obj.Note;
                // Each update resets OPS_Updated to false.
                command.Parameters.Add("@OPS_Updated", OdbcType.Bit).Value = false;
                // Added last to match the position of the WHERE marker; every row with this order
                // number is updated.
                command.Parameters.Add("@OPS_OrderNo", OdbcType.Int).Value = obj.OrdNo;
                command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                response = "Error for saving Order Pickup Scan Data into FRIMS Database.";
            }
            finally
            {
                if (command != null) command.Dispose();
            }
            return response;
        }
    }
}
