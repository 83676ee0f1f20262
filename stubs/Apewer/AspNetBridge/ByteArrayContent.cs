// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.AspNetBridge
{

    /// <summary>字节数组的内容。</summary>
    public class ByteArrayContent : HttpContent
    {

        byte[] _bytes;

        public ByteArrayContent(byte[] content)
        {
            _bytes = content;
        }

        internal override byte[] ReadBytes() => _bytes ?? new byte[0];

    }

}
