/*
 * Appends lists of strings, one per line, to a text file for each category and day in the folder
 * returned by SysInfo.instance.GetServerTemporaryPath(). The Save methods only choose the file
 * name prefix and pass the list on to Write.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FrimsFormDataLib
{
    public class WriteDataToFile
    {
        public static void SaveOrderSentTime(List<string> list)
        {
            string strFile = "OrderSentTime_";
            Write(strFile, list);
        }

        public static void SaveOrderUpdate(List<string> list)
        {
            string strFile = "OrderUpdate_";
            Write(strFile, list);
        }
            
        public static void SaveLocation(List<string> list)
        {
            string strFile = "Location_";
            Write(strFile, list);
        }

        public static void SaveLogStatus(List<string> list)
        {
            string strFile = "LogStatus_";
            Write(strFile, list);
        }

        /// <summary>
        /// The file name is the prefix followed by today's local date as yyyyMMdd and ".txt", so
        /// each day starts a new file. Every exception is swallowed, so when the folder or file
        /// cannot be opened the lines are dropped without any signal to the caller.
        /// </summary>
        public static void Write(string strFile, List<string> list)
        {
            StreamWriter streamWriter = null;

            try
            {
                DateTime dt = DateTime.Now;
                string strDt = dt.ToString("yyyyMMdd");
                string folder = SysInfo.instance.GetServerTemporaryPath();
                string path = folder + "\\" + strFile + strDt + ".txt";
                // An existing file is appended to; otherwise a new file is created, so repeated
                // calls on the same day add to one file.
                if (File.Exists(path))
                {
                    streamWriter = File.AppendText(path);
                }
                else
                {
                    streamWriter = new StreamWriter(path);
                }
                streamWriter.Flush();
                foreach (string s in list)
                {
                    streamWriter.WriteLine(s);
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (streamWriter != null)
                    streamWriter.Close();
            }
        }
    }
}
