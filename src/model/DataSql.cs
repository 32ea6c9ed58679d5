/*
 * Builds SQL text for lookups keyed by a device number and one upsert for order extra-service
 * data; the callers run the text. Each lookup joins from the asset table and takes its WHERE
 * filter from DBUtil.GetTelConditions for the given table alias.
 */
using FrimsFormDataLib.DB;
using System;

namespace FrimsFormDataLib.model
{
    public class DataSql
    {
        /// <summary>
        /// Doubles single quotes so a value stays inside its quoted literal, turning O'Neil into
        /// O''Neil. Null stays null, and concatenating it adds nothing.
        /// </summary>
        private static string Esc(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Updates the data and date of an existing order/item pair, or inserts a new row when none
        /// exists. cid is written only on insert and is not changed on update.
        /// </summary>
        public string GetInsertExtrSvcSql(string ordId, string name, string data, string strDt, string cid)
        {
            ordId = Esc(ordId);
            name = Esc(name);
            data = Esc(data);
            strDt = Esc(strDt);
            cid = Esc(cid);
            string strSql = "IF EXISTS (SELECT * FROM Brims.dbo.OrdExtraServicesData WHERE OD_ID='" + ordId + "' AND OESI_ID='" + name + "') " +
                            "UPDATE Brims.dbo.OrdExtraServicesData SET OESD_Data='" + data + "', OESD_Date='" + strDt + "' WHERE OD_ID='" + ordId + "' AND OESI_ID='" + name + "' " +
                            "ELSE " +
                            "INSERT INTO Brims.dbo.OrdExtraServicesData (OD_ID, OESI_ID, OESD_Data, OESD_Date, Cust_ID) VALUES " +
                            "('" + ordId + "', '" + name + "', '" + data + "', '" + strDt + "', '" + cid + "')";
            return strSql;
        }

        public string GetDeviceInfoSql(string tel)
        {
            // The LEFT JOINs keep the asset row even when it has no department or customer; the
            // customer columns then come back as DBNull.
            string strSql = "SELECT C.Cust_ID, C.Cust_Name, C.Cust_Pro_Len, A.Asset_ID, A.Asset_BBID FROM Brims.dbo.Asset AS A " + 
                            "LEFT JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID " +
                            "LEFT JOIN Brims.dbo.Customer AS C ON B.Cust_ID=C.Cust_ID WHERE " + DBUtil.GetTelConditions(tel, "A");
            return strSql;
        }

        public string GetOrdExtraSvcItemSql(string tel)
        {
            // The inner joins return rows only for assets whose department's customer has
            // extra-service items, ordered by item ID.
            string strSql = "SELECT C.OESI_ID,C.OESI_Name,C.OESI_Name_Fr,C.OESI_Type,C.OESI_AddDay,C.OESI_Note,C.Cust_ID,C.OESI_Item,C.OESI_Unit FROM Brims.dbo.Asset AS A " +
                            "JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID " +
                            "JOIN Brims.dbo.OrdExtraServicesItem AS C ON B.Cust_ID=C.Cust_ID WHERE " + DBUtil.GetTelConditions(tel, "A") + " ORDER BY OESI_ID";
            return strSql;
        }

        public string GetMockupExtraSvcItemSql(string cellno)
        {
            // Same join and filter as GetOrdExtraSvcItemSql, but without OESI_Name_Fr and without
            // ordering.
            string strSql = "SELECT C.OESI_ID,C.OESI_Name,C.OESI_Type,C.OESI_AddDay,C.OESI_Note,C.Cust_ID,C.OESI_Item,C.OESI_Unit FROM Brims.dbo.Asset AS A " +
                            "JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID " +
                            "JOIN Brims.dbo.OrdExtraServicesItem AS C ON B.Cust_ID=C.Cust_ID WHERE " + DBUtil.GetTelConditions(cellno, "A");
            return strSql;
        }

        public string GetDailyLogTypeSql(string tel)
        {
            string strSql = "SELECT C.DLT_ID,C.DLT_Name,C.DLT_Name_Fr,C.DLT_Status,C.DLT_Note,C.Cust_ID FROM Brims.dbo.Asset AS A " +
                            "JOIN Brims.dbo.Department AS B ON A.Dept_ID=B.Dept_ID " +
                            "JOIN Brims.dbo.DailyLog_Type AS C ON B.Cust_ID=C.Cust_ID WHERE " + DBUtil.GetTelConditions(tel, "A");
            return strSql;
        }

        public string GetOrdSubmitItemSql(string tel)
        {
            // Rows are ordered by order type and then sequence number, and the device filter
            // applies to the joined asset alias B.
            string strSql = "SELECT A.OSI_ID,A.OSI_Tag,A.OSI_DisplayName,A.OSI_OrderType, A.OSI_DisplayValue," + 
                            "A.OSI_SeqNo,A.OSI_Mandatory,A.OSI_ItemType,A.OSI_ItemList " +
                            "FROM Brims.dbo.OrderSubmitItem AS A LEFT JOIN Brims.dbo.Asset AS B ON A.Dept_ID=B.Dept_ID WHERE " +
                            DBUtil.GetTelConditions(tel, "B") +
                            "ORDER BY OSI_OrderType,OSI_SeqNo ";
            return strSql;
        }

        public string GetParaObjSql(string cellno)
        {
            // Returns the Parameter rows whose department matches the device's asset.
            string strSql = "SELECT PM_GPSSendTime,PM_GPSCaptureTime,PM_Push_Service,PM_SendDataWithGPS,PM_History_Ord,PM_History_Msg," + 
                            "PM_History_Log,PM_Pic_Num,PM_OrdUp_Mth,PM_OrdScanCube,PM_OrdScanCubeData " + 
                            "FROM Brims.dbo.Parameter AS A LEFT JOIN Brims.dbo.Asset AS B ON A.Dept_ID=B.Dept_ID WHERE " + DBUtil.GetTelConditions(cellno, "B");
            return strSql;
        }
    }
}
