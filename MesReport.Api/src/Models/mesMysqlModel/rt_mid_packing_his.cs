using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    /// <summary>
    /// Table set of mymesModel; the reports read this table through raw SQL only, so no column is mapped.
    /// </summary>
    [Table("js_mes.rt_mid_packing_his")]
    public class rt_mid_packing_his
    {
    }
}
