/*
 * Stores a document-capture image. The DOC_DATA field holds "type,note"; the first uploaded file
 * is written as a .jpg under a year\month\day folder, and a row pointing to that file is inserted
 * through ODBC. On success result.Title becomes "OK"; otherwise a message is added to
 * result.Detail.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Collections.Generic;

using FrimsFormDataLib.frims;

using HttpMultipartParser;

namespace FrimsFormDataLib.formdata
{
    public class DocCapture
    {
        public void SaveData(FormDataObj obj, Result result)
        {
            String mDoc = DataInfo.GetData("DOC_DATA", obj.parser.Parameters);
            if (string.IsNullOrEmpty(mDoc))
            {
                result.Detail.Add(DataInfo.ERR_NO_ITEM_DATA);
                return;
            }

            int cnt = (obj.parser.Files).Count;
            if (cnt == 0)
            {
                result.Detail.Add(DataInfo.ERR_NO_UPLOAD_FILE);
                return;
            }

            // "3,Signed" gives type 3 and note "Signed"; only the text between the first and
            // second comma is kept, so "3,a,b" gives note "a".
            String[] strAry = mDoc.Split(',');
            int type;
            {
                if (strAry.Length < 2 || !int.TryParse(strAry[0], out type))
                {
                    result.Detail.Add(DataInfo.ERR_UPLOAD_ITEM_DATA);
                    return;
                }
            }

            // Only the first file part is stored; further files are ignored.
            String retStr = SaveImage(obj.userObj.Asset_ID, obj.parser.Files[0].Data, type, strAry[1]);
            if (retStr == "OK")
                result.Title = "OK";
            else
                result.Detail.Add(retStr);
        }

        public String mPath = "";
        /// <summary>
        /// Returns "OK" or an error message. A failed file write returns before the database is
        /// used, but if the insert fails the image file stays on disk.
        /// </summary>
        public String SaveImage(String assetId, Stream stream, int type, String note)
        {
            string strFn = "";
            if (SaveAsFile(assetId, stream, out strFn) != "OK" || !File.Exists(strFn)) return "Image File cannot uploaded.";

            String retStr = "OK";
            OdbcConnection anysesdb = null;
            OdbcCommand cmd = null;
            try
            {
                anysesdb = new OdbcConnection(Info.db_con);
                anysesdb.Open();

                cmd = new OdbcCommand();
                cmd.Connection = anysesdb;
                String mSql = GetInsertImgAsFileSql(cmd, assetId, strFn, type, note);
                cmd.CommandText = mSql;
                cmd.ExecuteNonQuery();
                cmd.Dispose();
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
        private String SaveAsFile(String assetId, Stream stream, out String strFn)
        {
            // The UTC file time, counted in 100-nanosecond ticks, puts the moment of the upload
            // into the file name.
            String timeStamp = DateTime.Now.ToFileTimeUtc().ToString();
            int year = DateTime.Now.Year;
            int month = DateTime.Now.Month;
            int day = DateTime.Now.Day;
            // Folder parts are not zero-padded, so March gives "3" and not "03".
            String mPath = SysInfo.instance.GetDocumentCapturePath() + "\\" + year.ToString();
            CheckPath(mPath);
            mPath = mPath + "\\" + month.ToString();
            CheckPath(mPath);
            mPath = mPath + "\\" + day.ToString();
            CheckPath(mPath);

            strFn = mPath + "\\" + assetId + "_" + timeStamp + ".jpg";

            try
            {
                using (var file = new FileStream(strFn, FileMode.Create, FileAccess.Write))
                {
                    stream.CopyTo(file);
                }
            }
            catch (Exception e)
            {
                return "Error: " + e.Message;
            }

            return "OK";
        }

        private void CheckPath(String mPath)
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
        private String GetInsertImgAsFileSql(OdbcCommand cmd, String assetId, String strFn, int type, String note)
        {
            // The note is split at its first newline: the first line goes to DC_Unit and the rest
            // to DC_Note, each cut to 99 characters; "Unit 7\nDamaged box" gives unit "Unit 7" and
            // note "Damaged box". Split always returns at least one element.
            String[] strAry = note.Split(new char[] { '\n' }, 2);
            String strNote2 = "";
            String strNote1 = "";
            if (strAry.Length == 1)
            {
                strNote2 = "";
                strNote1 = strAry[0];
            }
            else if (strAry.Length == 2)
            {
                strNote2 = strAry[1];
                strNote1 = strAry[0];
            }

            if (strNote2.Length > 99) strNote2 = strNote2.Substring(0, 99);
            if (strNote1.Length > 99) strNote1 = strNote1.Substring(0, 99);

            // ODBC binds "?" placeholders by position, so parameters must be added in the column
            // order of the statement; their names are not used for binding.
            cmd.Parameters.AddWithValue("@Asset_ID", assetId ?? "");
            // DC_Date is stored in UTC.
            cmd.Parameters.AddWithValue("@DC_Date", DateTime.Now.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            cmd.Parameters.AddWithValue("@DC_Type", type);
            cmd.Parameters.AddWithValue("@DC_Url", strFn ?? "");
            cmd.Parameters.AddWithValue("@DC_Note", strNote2);
            cmd.Parameters.AddWithValue("@DC_Unit", strNote1);

            return "insert into brims.dbo.DocCapture (Asset_ID, DC_Date, DC_Type, DC_Url, DC_Note, DC_Unit) values (?, ?, ?, ?, ?, ?)";
        }
    }
}
