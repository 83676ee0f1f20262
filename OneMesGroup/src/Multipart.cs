/*
 * Splits a multipart/form-data request body into parts, each holding a name, a file name, a
 * content type and raw bytes. Parse walks the body one CRLF-terminated line at a time through
 * ReadLine and moves between three modes: before the first boundary, reading a part's headers, and
 * reading its data. Header lines go through ParseDisposition and a Content-Type check. Data lines
 * are rejoined with CRLF into a byte buffer until a line containing the boundary closes the part
 * and opens the next. Instances are filled only by Parse and expose read-only properties.
 */
using System.Collections.Generic;
using System.Text;
using Apewer;

namespace One.MesGroup
{
    public sealed class Multipart
    {
        string _type;
        string _name;
        string _filename;
        byte[] _data;

        /// <summary>
        /// Bodies shorter than MinLength are rejected outright. BufferSize is passed to each new
        /// ArrayBuilder for part data.
        /// </summary>
        const int MinLength = 6;
        const int BufferSize = 4096;
        const string Prefix = "multipart/form-data; boundary=";
        static readonly byte[] CRLF = new byte[] { 13, 10 };

        public string ContentType => _type;

        public string Name => _name;

        public string FileName => _filename;

        public byte[] Data => _data;

        /// <summary>
        /// Returns the bytes from offset up to the next eol match, without the eol. With no match
        /// it returns the rest of the array, or the array itself when offset is 0. It returns null
        /// only when the array is shorter than eol. For "ab\r\ncd" from offset 0 it returns "ab";
        /// from offset 4 the loop runs no times and "cd" is copied out.
        /// </summary>
        static byte[] ReadLine(byte[] eol, byte[] bytes, int offset)
        {
            int eolLength = eol.Length;
            int length = bytes.Length;
            if (length < eolLength) return null;

            {
                int max = length - eolLength;
                // max keeps bytes[i + j] inside the array for every j.
                for (int i = offset; i < max; i++)
                {
                    int c = i - offset;
                    int equals = 0;
                    for (int j = 0; j < eolLength; j++)
                        if (bytes[i + j] == eol[j]) equals++;
                    if (equals == eolLength)
                    {
                        byte[] buffer = new byte[c];
                        if (c > 0) System.Buffer.BlockCopy(bytes, offset, buffer, 0, c);
                        return buffer;
                    }
                }
            }

            if (offset < 1)
                return bytes;
                
            {
                byte[] buffer = new byte[length - offset];
                System.Buffer.BlockCopy(bytes, offset, buffer, 0, buffer.Length);
                return buffer;
            }
        }

        /// <summary>
        /// Decodes UTF-8 and turns a null result into an empty string, so callers can use string
        /// methods directly.
        /// </summary>
        static string Text(byte[] bytes)
        {
            return TextUtility.FromBytes(bytes, Encoding.UTF8) ?? "";
        }

        /// <summary>
        /// Tracks quoted values. Mode 0 collects unquoted text; at an opening quote that text
        /// decides whether the value is the name (2), the file name (3) or skipped (1). For
        /// form-data; name="f"; filename="a.txt" the first quote follows " name=", so f goes to
        /// name; then "; filename=" routes a.txt to fileName. Unquoted values are never captured,
        /// and a parameter not found keeps the caller's value.
        /// </summary>
        static void ParseDisposition(string disposition, ref string name, ref string fileName)
        {
            if (disposition.NotEmpty())
            {
                var buffer = new StringBuilder();
                var mode = 0;
                int count = disposition.Length;
                for (int i = 0; i < count; i++)
                {
                    var c = disposition[i];
                    switch (c)
                    {
                        case '"':
                            {
                                if (mode == 0)
                                {
                                    var prefix = buffer.ToString();
                                    // The leading space keeps "filename=" from also matching
                                    // "name=".
                                    if (prefix.EndsWith(" name=")) mode = 2;
                                    else if (prefix.EndsWith(" filename=")) mode = 3;
                                    else mode = 1;
                                    buffer.Clear();
                                }
                                else if (mode == 1) { buffer.Clear(); mode = 0; }
                                else if (mode == 2) { name = buffer.ToString(); buffer.Clear(); mode = 0; }
                                else if (mode == 3) { fileName = buffer.ToString(); buffer.Clear(); mode = 0; }
                                break;
                            }
                        default:
                            {
                                buffer.Append(c);
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>解析 <c>multipart/form-data</c> 数据格式。</summary>
        /// <param name="bytes">原始数据。</param>
        /// <param name="contentType">HTTP 的 Content-Type 头。</param>
        public static Multipart[] Parse(byte[] bytes, string contentType)
        {
            // Empty, short, non-multipart or boundary-less input yields an empty array, never
            // null. The prefix is compared in lower case, but the boundary is cut from the
            // original header and stripped of quotes.
            if (bytes == null || bytes.Length < MinLength) return new Multipart[0];
            if (contentType.IsEmpty()) return new Multipart[0];
            if (!contentType.Lower().StartsWith(Prefix)) return new Multipart[0];
            var boundary = contentType.Substring(Prefix.Length).Trim('"');
            if (boundary.IsEmpty()) return new Multipart[0];

            // Mode 0 is before the first boundary, 1 is inside a part's headers and 2 is inside
            // its data. part and buffer stay null until the first boundary line.
            var offset = 0;
            var mode = 0;
            var parts = new List<Multipart>();
            var part = default(Multipart);
            var buffer = default(ArrayBuilder<byte>);

            while (true)
            {
                if (offset >= bytes.Length) break;

                var line = ReadLine(CRLF, bytes, offset);

                // An empty line advances only past its CRLF. It switches from headers to data
                // once; inside data it adds a bare CRLF, so "a", "", "b" rebuild as a CRLF CRLF b.
                if (line.IsEmpty())
                {
                    switch (mode)
                    {
                        case 1: // 头部结束后的空行。
                            mode = 2;
                            break;
                        case 2:  // 数据中间的空行。
                            buffer.Add(CRLF);
                            break;
                        case 0:
                            break;
                    }

                    offset += 2;
                }
                else
                {
                    switch (mode)
                    {
                        case 0: // 未进入 part
                            {
                                var text = Text(line);
                                // The first line containing the boundary text starts the first
                                // part; preamble lines before it are dropped.
                                if (text.Contains(boundary))
                                {
                                    part = new Multipart();
                                    buffer = new ArrayBuilder<byte>(BufferSize);
                                    mode = 1;
                                }
                                break;
                            }

                        case 1: // 已进入 part
                            {
                                // Lines of 1024 bytes or more are not read as headers, and headers
                                // other than these two are ignored.
                                if (line.Length < 1024)
                                {
                                    var text = Text(line);

                                    // 转换 name field filename。
                                    if (text.StartsWith("Content-Disposition:"))
                                    {
                                        string name = null, fileName = null;
                                        ParseDisposition(text, ref name, ref fileName);
                                        // Name and file name are trimmed and URL-decoded before
                                        // being stored, as is the content type below.
                                        part._name = name.ToTrim().DecodeUrl();
                                        part._filename = fileName.ToTrim().DecodeUrl();
                                    }

                                    // 这是 MIME 类型。
                                    else if (text.StartsWith("Content-Type:")) part._type = text.Substring("Content-Type:".Length).ToTrim().DecodeUrl();
                                }
                                break;
                            }

                        case 2: // line.Length > 0
                            {
                                // Only lines under 80 bytes are checked for the boundary; longer
                                // lines always count as data.
                                if (line.Length < 80)
                                {
                                    var text = Text(line);
                                    if (text.Contains(boundary))
                                    {
                                        // A boundary line ends the current part and opens a new
                                        // one in header mode. The closing boundary therefore also
                                        // opens an empty part, which is handled after the loop.
                                        part._data = buffer.Export(false);
                                        parts.Add(part);
                                        part = new Multipart();
                                        buffer = new ArrayBuilder<byte>(BufferSize);
                                        mode = 1;
                                    }
                                    else
                                    {
                                        // CRLF goes only between lines, so the CRLF just before
                                        // the boundary is not part of the data.
                                        if (buffer.Count > 0) buffer.Add(CRLF);
                                        buffer.Add(line);
                                    }
                                }
                                else
                                {
                                    if (buffer.Count > 0) buffer.Add(CRLF);
                                    buffer.Add(line);
                                }
                                break;
                            }
                    }

                    // The offset skips the line and its CRLF. After a last line with no CRLF it
                    // passes the end, which ends the loop.
                    offset += line.Length;
                    offset += 2; // 0D 0A
                }
            }

            // 补充片段。
            if (part != null && part._type.NotEmpty())
            {
                part._data = buffer.Export(false);
                parts.Add(part);
            }

            return parts.ToArray();
        }
    }
}
