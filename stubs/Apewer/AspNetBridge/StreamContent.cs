// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
using System.IO;

namespace Apewer.AspNetBridge
{

    /// <summary>流的内容，从流的当前位置读到末尾。</summary>
    public class StreamContent : HttpContent
    {

        Stream _stream;

        public StreamContent(Stream content)
        {
            _stream = content;
        }

        internal override byte[] ReadBytes()
        {
            if (_stream == null) return new byte[0];
            using (var memory = new MemoryStream())
            {
                _stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

    }

}
