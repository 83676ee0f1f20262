// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.AspNetBridge
{

    /// <summary>Content-Type 标头的值。</summary>
    public class MediaTypeHeaderValue
    {

        public string MediaType { get; set; }

        public MediaTypeHeaderValue(string mediaType)
        {
            MediaType = mediaType;
        }

        public override string ToString() => MediaType;

    }

}
