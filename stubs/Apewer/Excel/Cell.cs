// Part of the stand-in for the Apewer library (no registry serves it), written from the callers.
namespace Apewer.Excel
{

    /// <summary>表格的单元格（调用方仅以别名引用）。</summary>
    public class Cell
    {
    }

}
