namespace SelvaNor.DAL
{
    /// <summary>
    /// Builds the SQL text of the report DALs; each caller runs the text against its own store.
    /// </summary>
    public partial class ReportDal
    {
    }
}
