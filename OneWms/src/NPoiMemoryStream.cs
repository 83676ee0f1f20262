/*
 * MemoryStream whose Close is ignored while AllowClose is false, so the stream stays readable
 * after another component closes it.
 */
using System.IO;

namespace One.Wms
{
    public class NPoiMemoryStream : MemoryStream
    {
        public NPoiMemoryStream()
        {
            AllowClose = true;
        }

        public bool AllowClose { get; set; }

        public override void Close()
        {
            // Stream.Dispose calls Close, so Dispose is skipped too until AllowClose is set back
            // to true.
            if (AllowClose)
                base.Close();
        }
    }
}
