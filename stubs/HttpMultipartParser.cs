// Stand-in for the HttpMultipartParser package, which NuGet here does not serve: only the members
// this project calls. The parsing itself is done by MultipartReader of Microsoft.AspNetCore.WebUtilities.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace HttpMultipartParser
{
    public class ParameterPart
    {
        public string Name { get; set; }
        public string Data { get; set; }
    }

    public class FilePart
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public Stream Data { get; set; }
    }

    public class MultipartFormDataParser
    {
        public IReadOnlyList<ParameterPart> Parameters { get; private set; }
        public IReadOnlyList<FilePart> Files { get; private set; }

        /// <summary>
        /// Reads a multipart/form-data body whose boundary is taken from its first line; a body
        /// that does not start with a boundary line throws InvalidDataException.
        /// </summary>
        public static MultipartFormDataParser Parse(Stream stream)
        {
            var body = new MemoryStream();
            stream.CopyTo(body);
            byte[] bytes = body.GetBuffer();
            int end = Array.IndexOf(bytes, (byte)'\n', 0, (int)body.Length);
            string firstLine = Encoding.UTF8.GetString(bytes, 0, end < 0 ? (int)body.Length : end).TrimEnd('\r');
            if (!firstLine.StartsWith("--") || firstLine.Length < 3)
                throw new InvalidDataException("The body is not multipart form data.");

            var parameters = new List<ParameterPart>();
            var files = new List<FilePart>();
            body.Position = 0;
            var reader = new MultipartReader(firstLine.Substring(2), body);
            MultipartSection section;
            while ((section = reader.ReadNextSectionAsync().GetAwaiter().GetResult()) != null)
            {
                ContentDispositionHeaderValue disposition;
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out disposition))
                    throw new InvalidDataException("A part has no Content-Disposition header.");
                string name = HeaderUtilities.RemoveQuotes(disposition.Name).ToString();
                var data = new MemoryStream();
                section.Body.CopyTo(data);
                data.Position = 0;
                if (disposition.IsFileDisposition())
                {
                    string fileName = HeaderUtilities.RemoveQuotes(disposition.FileName).ToString();
                    files.Add(new FilePart { Name = name, FileName = fileName, Data = data });
                }
                else
                {
                    parameters.Add(new ParameterPart { Name = name, Data = Encoding.UTF8.GetString(data.ToArray()) });
                }
            }
            return new MultipartFormDataParser { Parameters = parameters, Files = files };
        }
    }
}
