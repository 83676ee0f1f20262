// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>How Json text is laid out.</summary>
    public enum TextStyle
    {
        Compact
    }

}
