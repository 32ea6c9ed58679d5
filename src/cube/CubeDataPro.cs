/*
 * Inserts a phone number and a JSON string as a new row in MinovioMobile.dbo.SaveCubeJson, stamped
 * with the current local date and time. Both methods open their own connection from the given
 * connection string, bind values through positional ODBC parameters, and report the outcome
 * through the returned string. The second method also sets the Updated flag and UpdateDay.
 */
using System;
using System.Data.Odbc;

namespace FrimsFormDataLib.cube
{
	public class CubeDataPro
	{
		public string SaveCubeJsonData(string connstrm, string phone, string data)
        {
            // A null return means the row was written; a failed open returns a fixed text, and a
            // failed insert returns the exception message.
            string errmsg = null;
            // The using block disposes the connection on every path, including the early return
            // after a failed open.
            using (OdbcConnection dbConnection = new OdbcConnection(connstrm))
            {
                try
                {
                    dbConnection.Open();
                }
                catch (Exception e)
                {
                    errmsg = e.Message;

                    return "Database Connection Error.";
                }

                OdbcCommand cmd = null;
                try
                {
                    DateTime dat = DateTime.Now;
                    string strDate = dat.ToString("yyyyMMdd");
                    // "HHmm" gives four characters, so 14:05 becomes "1405", although the
                    // parameter below is sized 6.
                    string strTime = dat.ToString("HHmm");

                    // ODBC binds the ? markers by position, so the parameters must be added in the
                    // same order as the column list.
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime) VALUES (?, ?, ?, ?)", dbConnection);
                    cmd.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = strDate;
                    cmd.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = strTime;
                    cmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {

                    errmsg = e.Message;

                }
                finally
                {

                    if (cmd != null)
                        cmd.Dispose();
                }

            }
            return errmsg;
        }

        public string SaveCubeJsonUpdated(string connstrm, string phone, string data)
        {
            string errmsg = null;
            using (OdbcConnection dbConnection = new OdbcConnection(connstrm))
            {
                try
                {
                    dbConnection.Open();
                }
                catch (Exception e)
                {
                    errmsg = e.Message;

                    return "Database Connection Error.";
                }

                OdbcCommand cmd = null;
                try
                {
                    DateTime dat = DateTime.Now;
                    string strDate = dat.ToString("yyyyMMdd");
                    string strTime = dat.ToString("HHmm");


                    // Same insert as SaveCubeJsonData, plus Updated fixed at "1" and UpdateDay set
                    // to the same date string as AddDate.
                    cmd = new OdbcCommand("INSERT INTO MinovioMobile.dbo.SaveCubeJson (Phone, Json, AddDate, AddTime, Updated, UpdateDay) VALUES (?, ?, ?, ?, ?, ?)", dbConnection);
                    cmd.Parameters.Add("@Phone", OdbcType.NChar, 16).Value = phone;
                    cmd.Parameters.Add("@Json", OdbcType.NChar, 500).Value = data;
                    cmd.Parameters.Add("@AddDate", OdbcType.NChar, 8).Value = strDate;
                    cmd.Parameters.Add("@AddTime", OdbcType.NChar, 6).Value = strTime;
                    cmd.Parameters.Add("@Updated", OdbcType.NChar, 1).Value = "1";
                    cmd.Parameters.Add("@UpdateDay", OdbcType.NChar, 8).Value = strDate;

                    cmd.ExecuteNonQuery();

                }
                catch (Exception e)
                {

                    errmsg = e.Message;

                }
                finally
                {

                    if (cmd != null)
                        cmd.Dispose();
                }

            }
            return errmsg;
        }
	}
}
