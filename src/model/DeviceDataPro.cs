/*
 * Stores key/value data uploaded by a device as JSON. After checking the input and the user, it
 * deserializes a list of DataObject and upserts each item into the DeviceData table on one shared
 * connection, using a parameterized IF EXISTS / UPDATE / ELSE INSERT statement. Per-item database
 * errors are collected, and any error list is returned in place of the OK result.
 */
using FrimsFormDataLib.frims;
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Web.Script.Serialization;

namespace FrimsFormDataLib.model
{
    public class DeviceDataPro
    {
        /// <summary>
        /// Filled by CheckUser in the public UploadData and read by AddParameters for Asset_ID, so
        /// the user check has to run before any item is written.
        /// </summary>
        private BasicUserInfo userObj;

        public Result UploadData(string cellno, string data)
        {
            Result rt = new Result();
            if (string.IsNullOrEmpty(data))
            {
                rt.Detail.Add("Input Data is null or empty.");
                return rt;
            }

            BasicUserPro uhp = new BasicUserPro();
            uhp.CheckUser(rt, cellno, out userObj);
            if (rt.Detail.Count > 0)
            {
                return rt;
            }

            string logStr = null;
            string uploadStr = "OK";
            try
            {
                // A non-empty error list becomes the whole result, even when some items were
                // saved.
                List<string> lstError = UploadData(data);
                if (lstError.Count > 0)
                {
                    rt = Info.GetResult(lstError);
                    return rt;
                }
            }
            catch (Exception ex)
            {
                logStr = "Upload Device Data Error: " + ex.Message;
            }
            rt = Info.GetResult(logStr, uploadStr);
            return rt;
        }

        /// <summary>
        /// A failing item adds its message and the loop goes on to the next item. Malformed JSON,
        /// or JSON "null" (which gives a null list and fails at the foreach), ends in the outer
        /// catch as a single format error.
        /// </summary>
        private List<string> UploadData(string data)
        {
            List<string> lstError = new List<string>(); ;
            try
            {
                List<DataObject> lstData = GetDataList(data);
                using (var conn = new OdbcConnection(Info.db_con))
                {
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        lstError.Add("DB Connection Error: " + ex.Message);
                        return lstError;
                    }

                    foreach (DataObject obj in lstData)
                    {
                        OdbcCommand objCmd = null;
                        OdbcDataReader objReader = null;
                        try
                        {
                            string strSql = GetSql(obj);
                            objCmd = new OdbcCommand(strSql, conn);
                            AddParameters(objCmd, obj);
                            objCmd.ExecuteNonQuery();
                        }
                        catch (Exception ex)
                        {
                            lstError.Add("DB Operation Error: " + ex.Message);
                        }
                        finally
                        {
                            if (objReader != null) objReader.Close();
                            if (objCmd != null) objCmd.Dispose();
                        }
                    }//end for
                }
            }
            catch
            {
                lstError.Add("Upload Device Data Fomat Error.");
            }
            return lstError;
        }

        private List<DataObject> GetDataList(string data)
        {
            JavaScriptSerializer serializer = new JavaScriptSerializer();
            List<DataObject> list = serializer.Deserialize<List<DataObject>>(data);
            return list;
        }

        public class DataObject
        {
            public string Type;
            public string Id;
            public string Data;
        }

        private static string Esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// The text has eleven ? placeholders filled in order by AddParameters: 2 for the EXISTS
        /// check, 4 for the UPDATE (date, value, type, id) and 5 for the INSERT.
        /// </summary>
        private string GetSql(DataObject obj)
        {
            string strSql = "IF EXISTS (SELECT * FROM Brims.dbo.DeviceData WHERE Type=? AND DataId=?) " +
                            "UPDATE Brims.dbo.DeviceData SET AddDate=?, DataVal=? " +
                            "WHERE Type=? AND DataId=? ELSE INSERT INTO Brims.dbo.DeviceData " +
                            "(Asset_ID,Type,DataId,AddDate,DataVal) VALUES (?, ?, ?, ?, ?)";
            return strSql;
        }

        /// <summary>
        /// Null fields become "", and Data is cut to its first 500 characters. The timestamp is the
        /// server's local time as text, and the same value is used for both the update and the
        /// insert. The Add order must match the placeholder order in GetSql.
        /// </summary>
        private void AddParameters(OdbcCommand cmd, DataObject obj)
        {
            string dtStr = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string val = obj.Data ?? "";
            if (val.Length > 500) val = val.Substring(0, 500);
            string type = obj.Type ?? "";
            string id = obj.Id ?? "";
            string assetId = userObj.Asset_ID ?? "";
            cmd.Parameters.Add("@Type1", OdbcType.VarChar).Value = type;
            cmd.Parameters.Add("@DataId1", OdbcType.VarChar).Value = id;
            cmd.Parameters.Add("@AddDate1", OdbcType.VarChar).Value = dtStr;
            cmd.Parameters.Add("@DataVal1", OdbcType.VarChar).Value = val;
            cmd.Parameters.Add("@Type2", OdbcType.VarChar).Value = type;
            cmd.Parameters.Add("@DataId2", OdbcType.VarChar).Value = id;
            cmd.Parameters.Add("@Asset_ID", OdbcType.VarChar).Value = assetId;
            cmd.Parameters.Add("@Type3", OdbcType.VarChar).Value = type;
            cmd.Parameters.Add("@DataId3", OdbcType.VarChar).Value = id;
            cmd.Parameters.Add("@AddDate2", OdbcType.VarChar).Value = dtStr;
            cmd.Parameters.Add("@DataVal2", OdbcType.VarChar).Value = val;
        }
    }
}
