// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer
{

    /// <summary>A type that gives its own Json form.</summary>
    public interface IToJson
    {

        Json ToJson();

    }

}
