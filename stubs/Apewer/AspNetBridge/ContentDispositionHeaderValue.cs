// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.AspNetBridge
{

    /// <summary>Content-Disposition 标头的值。</summary>
    public class ContentDispositionHeaderValue
    {

        /// <summary>类型，例如 attachment。</summary>
        public string DispositionType { get; set; }

        public string FileName { get; set; }

        public ContentDispositionHeaderValue(string dispositionType)
        {
            DispositionType = dispositionType;
        }

        public override string ToString()
        {
            if (string.IsNullOrEmpty(FileName)) return DispositionType;
            var name = FileName.Trim('"');
            var ascii = new string(System.Array.ConvertAll(name.ToCharArray(), c => c < 32 || c > 126 || c == '"' || c == '\\' ? '_' : c));
            return $"{DispositionType}; filename=\"{ascii}\"; filename*=UTF-8''{System.Uri.EscapeDataString(name)}";
        }

    }

}
