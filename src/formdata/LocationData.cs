/*
 * Stores GPS points from the GPS_DATA field, one point per line with comma-separated values. The
 * lines are split, parsed and turned into one INSERT statement each; the statements are joined
 * with semicolons and run as a single ODBC command. Title becomes "OK" on success, otherwise the
 * error message is added.
 */
using System;
using System.Data;
using System.Data.Odbc;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

using FrimsFormDataLib.frims;

namespace FrimsFormDataLib.formdata
{
    public class LocationData
    {
        public void SaveData(FormDataObj obj, Result result)
        {
            String mDoc = DataInfo.GetData("GPS_DATA", obj.parser.Parameters);
            Log.WriteLog("GPS_DATA: " + mDoc);
            if (string.IsNullOrEmpty(mDoc))
            {
                result.Detail.Add(DataInfo.ERR_NO_ITEM_DATA);
                return;
            }

            Log.WriteLog("Asset_ID: " + obj.userObj.Asset_ID);

            String retStr = InsertProcess(obj.userObj.Asset_ID, mDoc);
            if (retStr == "OK")
                result.Title = "OK";
            else
                result.Detail.Add(retStr);
        }

        private String InsertProcess(String assetId, String str2)
        {
            List<String> list = new List<String>();
            String[] strAry;
            // A separator only counts when it is found after index 0; CRLF is chosen over LF, and
            // text with neither separator is one line.
            int pos1 = str2.IndexOf("\r\n");
            int pos2 = str2.IndexOf("\n");
            if (pos1 > 0)
            {
                strAry = Regex.Split(str2, "\r\n");
            }
            else if (pos2 > 0)
            {
                strAry = Regex.Split(str2, "\n");
            }
            else
            {
                strAry = new String[1];
                strAry[0] = str2;
            }

            int cnt = strAry.Length;
            for (int i = 0; i < cnt; i++)
            {
                list.Add(strAry[i]);
            }

            String retStr = InsertProcess(assetId, list);

            return retStr;
        }

        private String InsertProcess(String assetId, List<String> list)
        {
            String retStr = "OK";
            OdbcConnection anysesdb = null;
            OdbcCommand cmd = null;
            try
            {
                anysesdb = new OdbcConnection(Info.db_con);
                anysesdb.Open();

                String mSql = PrepareSQL(assetId, list);

                Log.WriteLog("SQL: " + mSql);

                cmd = new OdbcCommand(mSql, anysesdb);
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                retStr = e.Message;
            }
            finally
            {
                if (anysesdb != null) anysesdb.Close();
                if (cmd != null) cmd.Dispose();
            }
            return retStr;

        }

        /// <summary>
        /// Field order per line: lat, long, stamp, record time, time zone, altitude, speed, course;
        /// for example "1.5,2.5,S,T,Z,A,V,C" fills the columns in that order. Loc_Send is the
        /// server's local time.
        /// </summary>
        private String PrepareSQL(String assetId, List<String> list)
        {
            int cnt = 0;
            String mSql = "insert into Location (Asset_ID, Loc_Lat, Loc_Long, Loc_Record_Time, Loc_TimeZone, Loc_Send ,Loc_TimeStamp, Loc_Altitude, Loc_DateTime, Loc_Speed, Loc_Course) values (";
            StringBuilder sb = new StringBuilder();
            foreach (String mLine in list)
            {
                String[] mAry = mLine.Split(',');
                int mCnt = mAry.Length;
                // Lines with fewer than eight fields, such as a blank trailing line, are skipped;
                // fields after the eighth are ignored.
                if (mCnt < 8) continue;

                double mLat = Utilities.getDouble(mAry[0]);
                double mLon = Utilities.getDouble(mAry[1]);
                long mStamp = Utilities.getLong(mAry[2]);
                long mTime = Utilities.getLong(mAry[3]);
                int mZone = Utilities.getInteger(mAry[4]);
                double mAlt = Utilities.getDouble(mAry[5]);
                double mSpeed = Utilities.getDouble(mAry[6]);
                double mCrs = Utilities.getDouble(mAry[7]);

                // cnt works as a flag, so a semicolon comes before every statement except the
                // first: two lines give "insert…;insert…".
                if (cnt > 0)
                    sb.Append(";");
                else
                    cnt++;
                sb.Append(mSql);

                sb.Append("'");
                // Single quotes in the asset id are doubled so the value stays inside its quoted
                // literal. Numbers are written with the current culture's formatting.
                sb.Append((assetId ?? "").Replace("'", "''"));

                sb.Append("','");
                sb.Append(mLat);

                sb.Append("','");
                sb.Append(mLon);

                sb.Append("','");
                sb.Append(mStamp);

                sb.Append("','");
                sb.Append(mTime);

                sb.Append("','");
                sb.Append(mZone);

                sb.Append("','");
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                sb.Append("','");
                sb.Append(mAlt);

                // Loc_DateTime is derived from the stamp field through DateTimeConvert as a UTC
                // time, unlike Loc_Send.
                DateTime mDt = DateTimeConvert.ConvertJavaMiliSecondToUtcDateTime(mStamp);
                sb.Append("','");
                sb.Append(mDt.ToString("yyyy-MM-dd HH:mm:ss"));

                sb.Append("','");
                sb.Append(mSpeed);

                sb.Append("','");
                sb.Append(mCrs);

                sb.Append("')");
            }

            return sb.ToString();
        }
    }
}
