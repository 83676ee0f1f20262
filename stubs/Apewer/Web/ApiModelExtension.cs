// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.Web
{

    /// <summary>响应模型的扩展（调用方仅以 using static 引用）。</summary>
    public static class ApiModelExtension
    {
    }

}
