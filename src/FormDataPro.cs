/*
 * Handles multipart upload requests. Three entry points hand the whole request to processor
 * classes; the other three each read two request headers, parse the body with HttpMultipartParser,
 * copy the form parameters into Items and write every uploaded file into Comm.UP_FILE_PATH.
 * Header, parse and file-write failures all go as text into one Result.Detail list, and Title
 * becomes OK only when that list stays empty. The private helpers repeat Comm's header, item and
 * file logic, with the file writer bound to the fixed folder and returning nothing.
 */
using FrimsFormDataLib.formdata;
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel.Web;

using HttpMultipartParser;

namespace FrimsFormDataLib
{
    /// <summary>
    /// Has no fields; each call builds its own processor or Result.
    /// </summary>
    public class FormDataPro
    {
        /// <summary>
        /// Creates a fresh processor and returns its Result unchanged, as do the two methods after
        /// it.
        /// </summary>
        public Result DownloadFormData(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            DownloadFormDataPro proc = new DownloadFormDataPro();
            Result result = proc.Done(webRequestContext, stream);

            return result;
        }

        public Result UploadFormData(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            UploadFormDataPro proc = new UploadFormDataPro();
            Result result = proc.Done(webRequestContext, stream);

            return result;
        }

        public Result UploadMultiData(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            UploadMultiDataPro proc = new UploadMultiDataPro();
            Result result = proc.Done(webRequestContext, stream);

            return result;
        }

        public Result UploadFormDataFile(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            string mUserID = null;
            string mClassName = null;

            Result result = new Result();
            // Headers are read only when the request has any; a failed lookup adds entries to
            // Detail, which then keeps Title from becoming OK.
            if (webRequestContext.Headers.Count > 0)
            {
                mUserID = GetHeaderData(result, webRequestContext, "CellNo");
                mClassName = GetHeaderData(result, webRequestContext, "MethodName");
            }

            try
            {
                // An exception from parsing or from copying parameters is recorded as 'Get File
                // Info Error' and skips the file writes; per-file write errors are caught inside
                // WriterFiles, so the other files are still written.
                var parser = MultipartFormDataParser.Parse(stream);

                List<Item> items = GetItems(result, parser.Parameters);
                WriterFiles(result, parser.Files);
            }
            catch (Exception ex)
            {
                result.Detail.Add("Get File Info Error: " + ex.Message);
            }

            // Title is set only to OK here; when Detail has entries it keeps whatever value Result
            // starts with.
            if (result.Detail.Count == 0)
            {
                result.Title = Info.OK;
            }

            return result;
        }

        /// <summary>
        /// Same flow as UploadFormDataFile: headers, parse, items, then files into the fixed upload
        /// folder.
        /// </summary>
        public Result UploadImageFile(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            string mUserID = null;
            string mClassName = null;

            Result result = new Result();
            if (webRequestContext.Headers.Count > 0)
            {
                mUserID = GetHeaderData(result, webRequestContext, "CellNo");
                mClassName = GetHeaderData(result, webRequestContext, "MethodName");
            }

            try
            {
                var parser = MultipartFormDataParser.Parse(stream);

                List<Item> items = GetItems(result, parser.Parameters);
                WriterFiles(result, parser.Files);
            }
            catch (Exception ex)
            {
                result.Detail.Add("Get File Info Error: " + ex.Message);
            }

            if (result.Detail.Count == 0)
            {
                result.Title = Info.OK;
            }

            return result;
        }

        /// <summary>
        /// Reads the Authorization and ClassName headers instead of CellNo and MethodName;
        /// everything else follows UploadFormDataFile.
        /// </summary>
        public Result GetFileInfo(IncomingWebRequestContext webRequestContext, Stream stream)
        {
            string Authorization;
            string ClassName;

            Result result = new Result();
            if (webRequestContext.Headers.Count > 0)
            {
                Authorization = GetHeaderData(result, webRequestContext, "Authorization");
                ClassName = GetHeaderData(result, webRequestContext, "ClassName");
            }

            try
            {
                var parser = MultipartFormDataParser.Parse(stream);

                List<Item> items = GetItems(result, parser.Parameters);
                WriterFiles(result, parser.Files);
            }
            catch (Exception ex)
            {
                result.Detail.Add("Get File Info Error: " + ex.Message);
            }

            if (result.Detail.Count == 0)
            {
                result.Title = Info.OK;
            }

            return result;
        }



        #region private
        /// <summary>
        /// Same as Comm.GetHeaderData: null for a missing header, two Detail entries when the
        /// lookup throws.
        /// </summary>
        private string GetHeaderData(Result result, IncomingWebRequestContext webRequestContext, string name)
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
        /// Same copy as Comm.GetItems: parser order kept, an empty list for null or empty input.
        /// </summary>
        private List<Item> GetItems(Result result, IReadOnlyList<ParameterPart> parameters)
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
        /// Like Comm.WriterFiles but always writes into Comm.UP_FILE_PATH and returns nothing, so
        /// the caller learns only of failures, through 'File Write Error' entries, and never which
        /// names collision numbering chose.
        /// </summary>
        private void WriterFiles(Result result, IReadOnlyList<FilePart> files)
        {
            if (files != null && files.Count > 0)
            {
                var scnt = files.Count;
                for (var i = 0; i < scnt; i++)
                {
                    FilePart file = files[i];
                    // Only the last segment of the client file name is kept; collisions become
                    // name1.ext, name2.ext and so on, each built from the original name.
                    var filename = Path.Combine(Comm.UP_FILE_PATH, Path.GetFileName(file.FileName));
                    var original = filename;
                    var ni = 1;
                    while (File.Exists(filename))
                    {
                        filename = AddSuffix(original, ni.ToString() ?? "");
                        ni += 1;
                    }
                    try
                    {
                        using (FileStream dest = new FileStream(filename, FileMode.Create, FileAccess.Write))
                        {
                            file.Data.CopyTo(dest);
                        }
                    }
                    catch (Exception ex)
                    {
                        result.Detail.Add("File Write Error: " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// The suffix goes before the last extension, so photo.jpg with '3' gives photo3.jpg.
        /// </summary>
        private string AddSuffix(string filename, string suffix)
        {
            var fpath = Path.GetDirectoryName(filename);
            var fnameWithoutEx = Path.GetFileNameWithoutExtension(filename);
            var Extension = Path.GetExtension(filename);
            return Path.Combine(fpath, fnameWithoutEx + suffix + Extension);
        }

        #endregion
    }
}
