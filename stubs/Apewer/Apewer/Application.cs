// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>Named only by an alias (using Application = Apewer.Application).</summary>
    public class Application
    {
    }

}
