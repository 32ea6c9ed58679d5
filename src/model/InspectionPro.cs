/*
 * Serves inspection data for a user passed as cellno. It reads the inspection item catalogue as
 * JSON strings, and it writes uploaded inspection records and inspection history records into the
 * database. Each public method first runs BasicUserPro.CheckUser and stops with that Result if
 * CheckUser added any Detail entry. Uploads arrive as JSON and are deserialized with
 * JavaScriptSerializer into the nested classes at the end of the class. Each list entry then
 * becomes one parameterized INSERT on a single open ODBC connection. Rows are inserted one at a
 * time with no transaction, so a failing row is reported while the others are still written.
 */
using FrimsFormDataLib.frims;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Web.Script.Serialization;


namespace FrimsFormDataLib.model
{
    public class InspectionPro
    {

        /// <summary>
        /// Filled through the out parameter of each CheckUser call, so it holds the user from the
        /// most recent call on this instance.
        /// </summary>
        private BasicUserInfo userObj;
        /// <summary>
        /// Returns one Detail entry per InspectionItem row, each a JSON object, with Title set to
        /// "OK". A database error or an empty table instead yields a single message in Detail, and
        /// Title is not set to "OK".
        /// </summary>
        public Result GetInspectionItem(string cellno)
        {
            Result result_final = new Result();

            BasicUserPro checkUser = new BasicUserPro();
            checkUser.CheckUser(result_final, cellno, out userObj);
            if (result_final.Detail.Count > 0)
            {
                return result_final;
            }

            // Starts a new Result so the object passed through CheckUser is not carried into the
            // item list.
            result_final = new Result();

            const string sql = @"SELECT * FROM Brims.dbo.InspectionItem";

            DbProcess rep = new DbProcess();
            DataTable dt;
            // GetData returns null on success; any non-null text is treated as failure, and its
            // content is not passed on to the caller.
            string msg = rep.GetData(Info.db_con, sql, out dt);
            if (msg != null)
            {
                result_final.Detail.Add("The DB operation error.");
                return result_final;
            }

            if (dt == null || dt.Rows.Count == 0)
            {
                result_final.Detail.Add("No Inspection Item Data.");
                return result_final;
            }

            result_final.Title = "OK";
            foreach (DataRow dr in dt.Rows)
            {
                // A row whose values fail to parse throws out of this loop, and nothing in this
                // method catches it.
                InspectionItem item = GetInspectionItem(dr);
                string serializedData = GetDataString(item);
                result_final.Detail.Add(serializedData);
            }
            return result_final;

        }

        /// <summary>
        /// Maps one InspectionItem row to the object sent to the client. Int64.Parse and bool.Parse
        /// throw on a DBNull value, because its ToString is empty. bool.Parse accepts the
        /// True/False text that a bit column gives. TrimEnd drops trailing spaces from the item
        /// name.
        /// </summary>
        private InspectionItem GetInspectionItem(DataRow dr)
        {
            InspectionItem item = new InspectionItem();

            item.InspItem_ID = Int64.Parse(dr["InspItem_ID"].ToString());
            item.ItemName = dr["ItemName"].ToString().TrimEnd();
            item.IncludeTrailer = bool.Parse(dr["IncludeTrailer"].ToString());
            return item;
        }

        /// <summary>
        /// Produces compact JSON with the three properties, e.g.
        /// {"InspItem_ID":3,"ItemName":"Brakes","IncludeTrailer":true}.
        /// </summary>
        private string GetDataString(InspectionItem obj)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string serializedStr = serializer.Serialize(obj);
            return serializedStr;
        }


        /// <summary>
        /// Upload inspection data
        /// </summary>
        public Result UploadInspectionData(string cellno, string data)
        {
            Result result_final = new Result();
            // Empty data is rejected before the user check, so no database work is done for it.
            if (String.IsNullOrEmpty(data))
            {
                result_final.Detail.Add("Input Inspection Data is null or empty.");
            }
            else
            {
                BasicUserPro checkUser = new BasicUserPro();
                checkUser.CheckUser(result_final, cellno, out userObj);
                if (result_final.Detail.Count > 0)
                {
                    return result_final;
                }

                result_final = new Result();
                string msg = null;
                string final = "OK";
                try
                {
                    // UploadData collects its own errors. Any entry means at least one failure,
                    // and then the whole list is returned instead of the OK result; rows without
                    // errors have already been written.
                    List<string> errorList = UploadData(data);
                    if (errorList.Count > 0)
                    {
                        return Info.GetResult(errorList);
                    }
                }
                catch (Exception ex)
                {
                    // Reached only for exceptions that escape UploadData's own handlers.
                    msg = "Upload Inspection Data Error: " + ex.Message;
                }
                // msg is still null when the upload succeeded, so the result carries only the OK
                // text.
                result_final = Info.GetResult(msg, final);
            }
            return result_final;
        }


        /// <summary>
        /// Deserializes the upload and inserts one InspectionData row per entry of InspDataList,
        /// each combined with the shared InspPara header. Returns an empty list on full success,
        /// otherwise one message per failure. With three entries where the second fails, the list
        /// holds one DB Operation Error and two rows are stored.
        /// </summary>
        private List<string> UploadData(string data)
        {

            List<string> list = new List<string>();


            InspectionInfo info = GetUploadInspectionData(data);
            // Any JSON the serializer cannot map yields null here, which is reported as a format
            // error.
            if (info == null)
            {
                list.Add("Input Data Fromat Error.");
                return list;
            }

            try
            {
                using (OdbcConnection con = new OdbcConnection(Info.db_con))
                {
                    // A failed Open returns at once; the using block still disposes the
                    // connection.
                    try
                    {
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        list.Add("DB Connection Error: " + ex.Message);
                        return list;
                    }

                    foreach (InspectionData inspItem in info.InspDataList)
                    {
                        OdbcCommand odbcCommand = null;

                        // The per-row try keeps the loop going after a failed insert. A null
                        // InspPara also fails here, once for every row.
                        try
                        {
                            List<string> values = new List<string>();
                            string sql = GetSql(info.InspPara, inspItem, values);
                            odbcCommand = new OdbcCommand(sql, con);
                            AddParameters(odbcCommand, values);
                            odbcCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            list.Add("DB Operation Error: " + ex.Message);
                        }
                        finally
                        {
                            if (odbcCommand != null) odbcCommand.Dispose();
                        }
                    }
                }
            }
            catch
            {
                // Catches failures outside the per-row block, such as a missing InspDataList,
                // which makes the foreach throw.
                list.Add("Upload Device Data Fomat Error.");
            }
            return list;
        }


        /// <summary>
        /// Swallows every deserialization error and returns null, leaving the caller to report the
        /// format problem.
        /// </summary>
        private InspectionInfo GetUploadInspectionData(string data)
        {
            InspectionInfo info = null;
            try
            {

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                info = serializer.Deserialize<InspectionInfo>(data);

            }
            catch (Exception)
            {
            }
            return info;

        }


        /// <summary>
        /// Builds an INSERT whose column list and ? placeholders grow together. There are twelve
        /// fixed columns, plus each trailer plate, defect or repair field that is non-empty, tested
        /// by the same conditions in both passes. Values are appended in column order because ODBC
        /// binds ? markers by position. Example: only Trailer1_Plate and Defect_Trailer1 set gives
        /// 14 columns, 14 placeholders and 14 values.
        /// </summary>
        private string GetSql(InspectionPara para, InspectionData obj, List<string> values)
        {
            string sql = "INSERT INTO Brims.dbo.InspectionData (InspItem_ID,Asset_ID,Record_UtcTime,Record_DateTime,Location,Loc_Lat,Loc_Long,Truck_Maker,Truck_Plate,Odometer_Read,Defect_Truck,Repair_Truck";
            if (!String.IsNullOrEmpty(para.Trailer1_Plate)) sql += ",Trailer1_Plate";
            if (!String.IsNullOrEmpty(para.Trailer2_Plate)) sql += ",Trailer2_Plate";
            if (!String.IsNullOrEmpty(obj.Defect_Trailer1)) sql += ",Defect_Trailer1";
            if (!String.IsNullOrEmpty(obj.Repair_Trailer1)) sql += ",Repair_Trailer1";
            if (!String.IsNullOrEmpty(obj.Defect_Trailer2)) sql += ",Defect_Trailer2";
            if (!String.IsNullOrEmpty(obj.Repair_Trailer2)) sql += ",Repair_Trailer2";

            sql += ") VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?";
            values.Add(obj.InspItem_ID);
            values.Add(para.Asset_ID);
            values.Add(para.Record_UtcTime);
            values.Add(para.Record_DateTime);
            values.Add(para.Location);
            values.Add(para.Loc_Lat);
            values.Add(para.Loc_Long);
            values.Add(para.Truck_Maker);
            values.Add(para.Truck_Plate);
            values.Add(para.Odometer_Read);
            values.Add(obj.Defect_Truck);
            values.Add(obj.Repair_Truck);
            // These six checks must stay in the same order as the column checks above, or values
            // land in the wrong columns.
            if (!String.IsNullOrEmpty(para.Trailer1_Plate)) { sql += ", ?"; values.Add(para.Trailer1_Plate); }
            if (!String.IsNullOrEmpty(para.Trailer2_Plate)) { sql += ", ?"; values.Add(para.Trailer2_Plate); }
            if (!String.IsNullOrEmpty(obj.Defect_Trailer1)) { sql += ", ?"; values.Add(obj.Defect_Trailer1); }
            if (!String.IsNullOrEmpty(obj.Repair_Trailer1)) { sql += ", ?"; values.Add(obj.Repair_Trailer1); }
            if (!String.IsNullOrEmpty(obj.Defect_Trailer2)) { sql += ", ?"; values.Add(obj.Defect_Trailer2); }
            if (!String.IsNullOrEmpty(obj.Repair_Trailer2)) { sql += ", ?"; values.Add(obj.Repair_Trailer2); }
            sql += ")";

            return sql;

        }

        /// <summary>
        /// ODBC binds each ? by position, so values are bound in list order whatever their names. A
        /// null value is bound as an empty string rather than NULL.
        /// </summary>
        private void AddParameters(OdbcCommand command, List<string> values)
        {
            foreach (string value in values)
            {
                command.Parameters.AddWithValue("?", value ?? String.Empty);
            }
        }



        /// <summary>
        ///   Upload inspection history data
        /// </summary>
        public Result UploadInspHx(string cellno, string data)
        {
            // Same flow as UploadInspectionData but for inspection history: empty data is rejected
            // first, then the user is checked, then UploadHxData runs.
            Result result_final = new Result();
            if (String.IsNullOrEmpty(data))
            {
                result_final.Detail.Add("Input Inspection History Data is null or empty.");
            }
            else
            {
                BasicUserPro checkUser = new BasicUserPro();
                checkUser.CheckUser(result_final, cellno, out userObj);
                if (result_final.Detail.Count > 0)
                {
                    return result_final;
                }

                result_final = new Result();
                string msg = null;
                string final = "OK";
                try
                {
                    // A non-empty error list is returned as it is; the rows that succeeded stay in
                    // the table.
                    List<string> errorList = UploadHxData(data);
                    if (errorList.Count > 0)
                    {
                        return Info.GetResult(errorList);
                    }
                }
                catch (Exception ex)
                {
                    msg = "Upload Inspection Data Error: " + ex.Message;
                }
                result_final = Info.GetResult(msg, final);
            }
            return result_final;
        }

        /// <summary>
        /// Same flow as UploadData, but entries of InspHxDataList are paired with InspHxHead and
        /// written to InspectionHx. A null InspHxHead fails inside the per-row try, once per entry.
        /// A null InspHxDataList falls through to the outer catch.
        /// </summary>
        private List<string> UploadHxData(string data)
        {

            List<string> list = new List<string>();


            InspHx info = GetUploadInspHxData(data);
            // Null means the JSON could not be mapped onto InspHx.
            if (info == null)
            {
                list.Add("Input Data Fromat Error.");
                return list;
            }

            try
            {
                using (OdbcConnection con = new OdbcConnection(Info.db_con))
                {
                    try
                    {
                        con.Open();
                    }
                    catch (Exception ex)
                    {
                        list.Add("DB Connection Error: " + ex.Message);
                        return list;
                    }

                    foreach (InspHxData inspItem in info.InspHxDataList)
                    {
                        OdbcCommand odbcCommand = null;

                        try
                        {
                            List<string> values = new List<string>();
                            string sql = GetSql(info.InspHxHead, inspItem, values);
                            odbcCommand = new OdbcCommand(sql, con);
                            AddParameters(odbcCommand, values);
                            odbcCommand.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            list.Add("DB Operation Error: " + ex.Message);
                        }
                        finally
                        {
                            if (odbcCommand != null) odbcCommand.Dispose();
                        }
                    }
                }
            }
            catch
            {
                list.Add("Upload Device Data Fomat Error.");
            }
            return list;
        }

        /// <summary>
        /// Returns null on any deserialization error, which UploadHxData reports as a format error.
        /// </summary>
        private InspHx GetUploadInspHxData(string data)
        {
            InspHx info = null;
            try
            {

                JavaScriptSerializer serializer = new JavaScriptSerializer();
                info = serializer.Deserialize<InspHx>(data);

            }
            catch (Exception)
            {
            }
            return info;

        }


        /// <summary>
        /// Builds the fixed ten-column InspectionHx insert and fills values in column order.
        /// InspHx_UtcTime is stored twice. The first copy is the raw string. The second is a local
        /// time made by Utilities.getLong and DateTimeConvert.ConvertJavaMiliSecondToLocalDateTime,
        /// formatted as yyyy-MM-dd HH:mm:ss.
        /// </summary>
        private string GetSql(InspHxHead inspHxHead, InspHxData inspHxData, List<string> values)
        {
            DateTime locTime = DateTimeConvert.ConvertJavaMiliSecondToLocalDateTime(Utilities.getLong(inspHxHead.InspHx_UtcTime));
            string strLocTime = locTime.ToString("yyyy-MM-dd HH:mm:ss");
            const string sql = @"INSERT INTO Brims.dbo.InspectionHx (InspItem_ID,Asset_ID,InspHx_Type,InspHx_UtcTime,InspHx_LocTime,Loc_Lat,Loc_Long,Trailer_No,Insp_Status,Insp_Note) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
            values.Add(inspHxData.InspItem_ID);
            values.Add(inspHxHead.Asset_ID);
            values.Add(inspHxHead.InspHx_Type);
            values.Add(inspHxHead.InspHx_UtcTime);
            values.Add(strLocTime);
            values.Add(inspHxHead.Loc_Lat);
            values.Add(inspHxHead.Loc_Long);
            values.Add(inspHxHead.Trailer_No);
            values.Add(inspHxData.Insp_Status);
            values.Add(inspHxData.Insp_Note);

            return sql;

        }






        /// <summary>
        /// Header of a history upload, shared by every entry of InspHxDataList.
        /// </summary>
        public class InspHxHead
        {
            public string Asset_ID { get; set; }
            public string InspHx_Type { get; set; }
            public string InspHx_UtcTime { get; set; }
            public string Loc_Lat { get; set; }
            public string Loc_Long { get; set; }
            public string Trailer_No { get; set; }
        }
        /// <summary>
        /// One history line per inspection item; InspItem_ID is bound as text.
        /// </summary>
        public class InspHxData
        {
            public string InspItem_ID { get; set; }
            public string Insp_Status { get; set; }
            public string Insp_Note { get; set; }
        }
        /// <summary>
        /// Root of the history JSON, shaped {"InspHxHead":{...},"InspHxDataList":[{...},...]}.
        /// </summary>
        public class InspHx
        {
            public InspHxHead InspHxHead { get; set; }
            public List<InspHxData> InspHxDataList { get; set; }
        }


        /// <summary>
        /// Header of an inspection upload. An empty Trailer1_Plate or Trailer2_Plate leaves that
        /// column out of the insert.
        /// </summary>
        public class InspectionPara
        {
            public string Asset_ID { get; set; }
            public string Record_UtcTime { get; set; }
            public string Record_DateTime { get; set; }
            public string Location { get; set; }
            public string Loc_Lat { get; set; }
            public string Loc_Long { get; set; }
            public string Truck_Maker { get; set; }
            public string Truck_Plate { get; set; }
            public string Trailer1_Plate { get; set; }
            public string Trailer2_Plate { get; set; }
            public string Odometer_Read { get; set; }
        }

        /// <summary>
        /// Root of the inspection JSON: the InspPara header plus the per-item list.
        /// </summary>
        public class InspectionInfo
        {
            public InspectionPara InspPara { get; set; }
            public List<InspectionData> InspDataList { get; set; }
        }

        /// <summary>
        /// Per-item findings. The four trailer fields are written only when non-empty.
        /// </summary>
        public class InspectionData
        {
            public string InspItem_ID { get; set; }
            public string Defect_Truck { get; set; }
            public string Repair_Truck { get; set; }
            public string Defect_Trailer1 { get; set; }
            public string Repair_Trailer1 { get; set; }
            public string Defect_Trailer2 { get; set; }
            public string Repair_Trailer2 { get; set; }
        }

        /// <summary>
        /// Catalogue entry returned by GetInspectionItem; its typed properties make the JSON carry
        /// a number and a boolean.
        /// </summary>
        public class InspectionItem
        {
            public long InspItem_ID { get; set; }
            public string ItemName { get; set; }
            public bool IncludeTrailer { get; set; }
        }


    }






}
