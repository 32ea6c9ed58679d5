/*
 * Checks encrypted tokens and PINs against a database over ODBC, and builds an SQL phone-number
 * condition. The overloads that take an encrypted string pass it to Encryption.Keys.Key.Decryption
 * with 256 and split the result on commas. They check that the trailing part's digit sum equals
 * the caller's code_sum, then hand the remaining parts to the database overload of the same name.
 * The database overloads record their outcome in the shared static Info.msg, starting from "OK",
 * and return it. Callers therefore treat exactly "OK" as success and any other text as the reason
 * for failure.
 */
using System;
using System.Text;
using System.Data.Odbc;

namespace FrimsFormDataLib.DB
{
	public class DBUtil
	{
		/// <summary>
		/// Expects the decrypted text to be exactly three comma-separated parts: asset id, token,
		/// and a digit run whose sum must equal code_sum. A format or checksum failure returns the
		/// error text without touching the database and leaves both outs empty. Otherwise the outs
		/// get the first two parts even if the database check that follows fails.
		/// </summary>
		public static string CheckToken(string strToken, int code_sum, out string assetId, out string token)
		{
			assetId = "";
			token = "";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			string strContext = key.Decryption(256, strToken);

			// Text with no comma would also fail the three-part test below; this check only
			// returns earlier.
			if (strContext.IndexOf(",") == -1)
				return "The Token is not correct!";

			string[] strTokens = strContext.Split(',');
			if (strTokens.Length != 3)
				return "The Token is not correct!";


			if (!CheckSum(strTokens[2], code_sum))
				return "The Token is not correct!";

			assetId = strTokens[0];
			token = strTokens[1];
			return CheckToken(assetId, token);
		}

		/// <summary>
		/// Adds up the digits of code one character at a time, so "4071" gives 4+0+7+1 = 12 and an
		/// empty string gives 0. The first character Int32.Parse rejects, such as a letter, space
		/// or sign, stores the parse error in Info.msg and returns -1.
		/// </summary>
		public static int  GetSum(string code)
		{
			int nLen = code.Length;
			int nSum = 0;
			for (int i = 0; i < nLen; i++)
			{
				string str = code.Substring(i, 1);
				try
				{
					nSum += Int32.Parse(str);
				}
				catch (Exception e)
				{
					Info.msg = e.Message;
					return -1;
				}

			}
			return nSum;
		}

		
		/// <summary>
		/// Computes the same digit sum as GetSum and compares it with in_sum: "305" is true for 8
		/// and false for 9. A non-digit records the parse error in Info.msg and yields false. An
		/// empty code sums to 0, so it passes only when in_sum is 0.
		/// </summary>
		public static bool CheckSum(string code, int in_sum)
		{
			int nLen = code.Length;
			int nSum = 0;
			for (int i = 0; i < nLen; i++)
			{
				string str = code.Substring(i, 1);
				try
				{
					nSum += Int32.Parse(str);
				}
				catch (Exception e)
				{
					Info.msg = e.Message;
					return false;
				}
			}

			if (in_sum != nSum)
				return false;

			return true;
		}


		// asset_id token
		public static string CheckToken(string strAssetId, string strToken)
		{
			// Info.msg starts as "OK" and is overwritten by any failure text or exception message;
			// whatever it holds at the end is returned.
			Info.msg = "OK";

			OdbcConnection connection = null;
			OdbcCommand cmd1 = null;
			try
			{
				// Parsing to long first means only a number reaches the quoted literal built
				// below; non-numeric input throws and the catch returns the exception message.
				long assetid = Convert.ToInt64(strAssetId);

				connection = new OdbcConnection(Info.db_con);
				connection.Open();

				StringBuilder sbQ1 = new StringBuilder();
				sbQ1.Append("select Token from MngToken where Asset_ID=");
				sbQ1.Append("'");
				sbQ1.Append(assetid);
				sbQ1.Append("'");

				string strQ1 = sbQ1.ToString();
				cmd1 = new OdbcCommand(strQ1, connection);
				int hasid1 = cmd1.ExecuteNonQuery();
				OdbcDataReader reader1 = cmd1.ExecuteReader();

				if (!reader1.HasRows)
				{
					reader1.Close();
					Info.msg = "The Token is not correct!";
				}

				else
				{
					// Every returned row is checked, and nothing resets the message once a row's
					// token differs, so all rows must match for the result to stay "OK".
					while (reader1.Read())
					{
						int nFields = reader1.FieldCount;
						if (nFields == 0)
						{
							Info.msg = "The Token is not correct!";
						}
						else
						{
							string strDBToken = reader1.GetString(0);

							if (strDBToken != strToken)
							{
								Info.msg = "The Token is not correct!";
							}

						}
					}
					reader1.Close();
				}
				// Nulling the connection after a normal close keeps the finally block from closing
				// it twice; after an exception it is still set and is closed there.
				connection.Close();
				connection = null;

			}

			catch (Exception e)
			{
				Info.msg = e.Message;
			}
			finally
			{
				if (connection != null)
					connection.Close();

				if (cmd1 != null)
					cmd1.Dispose();
			}

			return Info.msg;
		}



		/// <summary>
		/// Expects the decrypted text to be exactly two comma-separated parts: the PIN and a digit
		/// run whose sum must equal code_sum. Format or checksum failures return the error text
		/// with both outs empty; otherwise the PIN is looked up by the database overload.
		/// </summary>
		public static string CheckPin(string strCode, int code_sum, out string strAssetId, out string strBBYID)
		{
			string strPin = "";
			strAssetId = "";
			strBBYID = "";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			string strContext = key.Decryption(256, strCode);

			if (strContext.IndexOf(",") == -1)
				return "The data format is not correct!";

			string[] strpins = strContext.Split(',');
			if (strpins.Length != 2)
				return "The data format is not correct!";


			if (!CheckSum(strpins[1], code_sum))
				return "The data format is not correct!";

			strPin = strpins[0];
			return CheckPin(strPin, out strAssetId, out strBBYID);


		}

		/// <summary>
		/// Decodes and checks the input like the overload above, but the ids found by the lookup go
		/// into locals and are dropped, so the caller gets only the status and the decoded PIN.
		/// </summary>
		public static string CheckPin(string strCode, int code_sum, out string strPin)
		{
			strPin = "";
			string strid = "";
			string strBBY = "";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			string strContext = key.Decryption(256, strCode);

			if (strContext.IndexOf(",") == -1)
				return "The data format is not correct!";

			string[] strpins = strContext.Split(',');
			if (strpins.Length != 2)
				return "The data format is not correct!";


			if (!CheckSum(strpins[1], code_sum))
				return "The data format is not correct!";

			strPin = strpins[0];
			return CheckPin(strPin, out strid, out strBBY);


		}


		// pin 
		public static string CheckPin(string strPin, out string strAssetId, out string strBBYID)
		{
			Info.msg = "OK";

			OdbcConnection connection = null;
			OdbcCommand cmd1 = null;
			strAssetId = "";
			strBBYID = "";
			try
			{
				connection = new OdbcConnection(Info.db_con);
				connection.Open();

				StringBuilder sbQ1 = new StringBuilder();
				sbQ1.Append("select Asset_ID, Asset_BBID from Asset where Asset_Pin=");
				// The ? is an ODBC positional marker, so the parameter is bound by its order, and
				// a null PIN is sent as DBNull.
				sbQ1.Append("?");

				string strQ1 = sbQ1.ToString();
				cmd1 = new OdbcCommand(strQ1, connection);
				cmd1.Parameters.AddWithValue("@Pin", (object)strPin ?? DBNull.Value);
				int hasid1 = cmd1.ExecuteNonQuery();
				OdbcDataReader reader1 = cmd1.ExecuteReader();

				if (!reader1.HasRows)
				{
					reader1.Close();
					Info.msg = "Invalid PIN for the frims system!";
				}

				else
				{
					// When several assets share the PIN, each row overwrites the outs and the last
					// row read wins. A NULL second column leaves strBBYID empty, and a GetInt64
					// read that throws surfaces as the exception message through the catch.
					while (reader1.Read())
					{
						int nFields = reader1.FieldCount;
						if (nFields == 0)
						{
							Info.msg = "Invalid PIN for the frims system!";
						}
						else
						{
							long lAssetId = reader1.GetInt64(0);
							if (!reader1.IsDBNull(1))
								strBBYID = reader1.GetString(1).Trim();
							strAssetId = Convert.ToString(lAssetId);
						}
					}
					reader1.Close();
				}
				connection.Close();
				connection = null;

			}

			catch (Exception e)
			{
				Info.msg = e.Message;
			}
			finally
			{
				if (connection != null)
					connection.Close();

				if (cmd1 != null)
					cmd1.Dispose();
			}

			return Info.msg;
		}


		// asset_id token custom_id
		public static string CheckTokenWithCustomId(string strToken, int code_sum, out string assetId, out string token, out string customId, out string bbId)
		{
			assetId = "";
			token = "";
			customId = "";
			bbId = "";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			string strContext = key.Decryption(256, strToken);

			if (strContext.IndexOf(",") == -1)
				return "The Token is not correct!";

			string[] strTokens = strContext.Split(',');
			if (strTokens.Length != 3)
				return "The Token is not correct!";


			if (!CheckSum(strTokens[2], code_sum))
				return "The Token is not correct!";

			assetId = strTokens[0];
			token = strTokens[1];
			return CheckTokenWithCustomId(assetId, token, out customId, out bbId);
		}

		// asset_id token custom_id
		public static string CheckTokenWithCustomId(string strAssetId, string strToken, out string customId, out string bbId)
		{
			Info.msg = "OK";

			OdbcConnection connection = null;
			OdbcCommand cmd1 = null;
			customId = "";
			bbId = "";
			try
			{
				connection = new OdbcConnection(Info.db_con);
				connection.Open();

				StringBuilder sbQ1 = new StringBuilder();

				// Joins asset to department to customer for the customer id, and asset to MngToken
				// for the stored token; an asset missing any link in that chain returns no rows
				// and fails.
				sbQ1.Append("select C.Cust_ID, A.Asset_BBID, D.Token from ");
				sbQ1.Append("Brims.dbo.Asset as A, ");
				sbQ1.Append("Brims.dbo.Department as B, ");
				sbQ1.Append("Brims.dbo.Customer as C, ");
				sbQ1.Append("Brims.dbo.MngToken as D ");
				sbQ1.Append("where A.Dept_ID = B.Dept_ID and ");
				sbQ1.Append("B.Cust_ID = C.Cust_ID and ");
				sbQ1.Append("D.Asset_ID = A.Asset_ID and ");
				sbQ1.Append("A.Asset_ID=?");

				string strQ1 = sbQ1.ToString();
				cmd1 = new OdbcCommand(strQ1, connection);
				cmd1.Parameters.AddWithValue("@AssetId", (object)strAssetId ?? DBNull.Value);
				int hasid1 = cmd1.ExecuteNonQuery();
				OdbcDataReader reader1 = cmd1.ExecuteReader();

				if (!reader1.HasRows)
				{
					reader1.Close();
					Info.msg = "The Token is not correct!";
				}
				else
				{
					while (reader1.Read())
					{
						int nFields = reader1.FieldCount;
						if (nFields == 0)
						{
							Info.msg = "The Token is not correct!";
						}
						else
						{
							// customId and bbId are filled before the token comparison, so they
							// hold values even when the result is a failure text. With several
							// rows the last row's ids remain, and any mismatch fails.
							customId = Convert.ToString(reader1.GetInt64(0));

							if (!reader1.IsDBNull(1))
							{
								bbId = reader1.GetString(1).Trim();
							}
							string strDBToken = reader1.GetString(2);

							if (strDBToken != strToken)
							{
								Info.msg = "The Token is not correct!";
							}

						}
					}
					reader1.Close();
				}
				connection.Close();
				connection = null;

			}

			catch (Exception e)
			{
				Info.msg = e.Message;
			}
			finally
			{
				if (connection != null)
					connection.Close();

				if (cmd1 != null)
					cmd1.Dispose();
			}

			return Info.msg;

		}

		/// <summary>
		/// Decodes the PIN and checks its checksum like CheckPin. The PIN is then resolved to asset
		/// id, trimmed Asset_BBID and customer id.
		/// </summary>
		public static string CheckPinWithCustomId(string strCode, int code_sum, out string strAssetId, out string strBBYID, out string customId)
		{
			string strPin = "";
			strAssetId = "";
			strBBYID = "";
			customId = "";

			Encryption.Keys.Key key = new Encryption.Keys.Key();
			string strContext = key.Decryption(256, strCode);

			if (strContext.IndexOf(",") == -1)
				return "The data format is not correct!";

			string[] strpins = strContext.Split(',');
			if (strpins.Length != 2)
				return "The data format is not correct!";


			if (!CheckSum(strpins[1], code_sum))
				return "The data format is not correct!";

			strPin = strpins[0];
			return CheckPinWithCustomId(strPin, out strAssetId, out strBBYID, out customId);


		}

		// pin 
		public static string CheckPinWithCustomId(string strPin, out string strAssetId, out string strBBYID, out string customId)
		{
			Info.msg = "OK";

			OdbcConnection connection = null;
			OdbcCommand cmd1 = null;
			strAssetId = "";
			strBBYID = "";
			customId = "";
			try
			{
				connection = new OdbcConnection(Info.db_con);
				connection.Open();

				StringBuilder sbQ1 = new StringBuilder();

				// Inner joins through Department to Customer, so a PIN whose asset lacks a
				// department or customer row is reported as invalid.
				sbQ1.Append("select A.Asset_ID, C.Cust_ID, A.Asset_BBID from ");
				sbQ1.Append("Brims.dbo.Asset as A, ");
				sbQ1.Append("Brims.dbo.Department as B, ");
				sbQ1.Append("Brims.dbo.Customer as C ");
				sbQ1.Append("where A.Dept_ID = B.Dept_ID and ");
				sbQ1.Append("B.Cust_ID = C.Cust_ID and ");
				sbQ1.Append("A.Asset_Pin=?");

				string strQ1 = sbQ1.ToString();
				cmd1 = new OdbcCommand(strQ1, connection);
				cmd1.Parameters.AddWithValue("@Pin", (object)strPin ?? DBNull.Value);
				int hasid1 = cmd1.ExecuteNonQuery();
				OdbcDataReader reader1 = cmd1.ExecuteReader();

				if (!reader1.HasRows)
				{
					reader1.Close();
					Info.msg = "Invalid PIN for the frims system!";
				}
				else
				{
					// With several matching rows the outs end up with the last row's values.
					long lAssetId = 0;
					long lCustId = 0;
					while (reader1.Read())
					{
						int nFields = reader1.FieldCount;
						if (nFields == 0)
						{
							Info.msg = "Invalid PIN for the frims system!";
						}
						else
						{
							lAssetId = reader1.GetInt64(0);
							lCustId = reader1.GetInt64(1);
							if (!reader1.IsDBNull(2))
								strBBYID = reader1.GetString(2).Trim();
							strAssetId = Convert.ToString(lAssetId);
							customId = Convert.ToString(lCustId);

						}
					}
					reader1.Close();
					
				}



				connection.Close();
				connection = null;

			}

			catch (Exception e)
			{
				Info.msg = e.Message;
			}
			finally
			{
				if (connection != null)
					connection.Close();

				if (cmd1 != null)
					cmd1.Dispose();
			}

			return Info.msg;
		}




		/// <summary>
		/// Builds an SQL condition matching Asset_Phone in its 10-character form or its
		/// 11-character form with a leading "1". For tel "0123456789" and letter "A" it returns
		/// "(A.Asset_Phone='0123456789' OR A.Asset_Phone='10123456789')". An 11-character tel drops
		/// its first character, whatever it is, for the short form. Any other length uses tel
		/// unchanged in both halves, and letter is inserted as the table alias as given.
		/// </summary>
		public static string GetTelConditions(string tel, string letter)
		{
			string tel10 = tel;
			string tel11 = tel;
			if (tel.Length == 10)
			{
				tel11 = "1" + tel;
			}
			else if (tel.Length == 11)
			{
				tel10 = tel.Substring(1);
			}

			// Doubling each single quote keeps the phone text inside its quoted literal.
			string strc = "(" + letter + ".Asset_Phone='" + tel10.Replace("'", "''") + "' OR " + letter + ".Asset_Phone='" + tel11.Replace("'", "''")
				+ "')";
			return strc;

		}
	}
}
