/*
 * Looks up the bill-of-materials lines for one BOM id, joining each component in mes_main with its
 * description from the mes_level4_iface part master, and maps them onto BomIdBomDto.
 */
using Warehouse.Models.mesModel;
using Warehouse.Models.mesLevel4;
using Warehouse.Models.DTO;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
namespace Warehouse.DAL.Config.BOM
{
    /// <summary>
    /// BomId操作类
    /// </summary>
    public class BomIdMSDal
    {
        /// <summary>
        /// 根据BomId查询Bom
        /// </summary>
        /// <param name="BomId"></param>
        /// <returns></returns>
        public List<BomIdBomDto> QueryBomIdBom(string BomId)
        {
            using (var context = new mesModel())
            using (var mes = new mesLevel4Model())
            {
                // The inner join drops BOM lines whose part number has no master_part row; the
                // column aliases must match the BomIdBomDto property names for SqlQuery to fill
                // them, and @bomId is bound as a parameter.
                string strsql = @"SELECT a.[bom_id] as bomId
      ,a.[bom_part_nbr] as partnumber
      ,[is_primary] as isPrimary
      ,[primary_part] as alternativePartNumber
      ,[serial_requirement] as unitConsumption
      ,[uom] as unit
      ,[part_type_desc] as parttype
      ,[lost_ratio] as lossRate
      ,b.descriptions as partnumberDescription
  FROM [mes_main].[dbo].[config_bom_id] a
  inner join mes_level4_iface.dbo.master_part b on a.bom_part_nbr = b.bom_part_nbr
  where a.bom_id=@bomId";
                return context.SqlQuery<BomIdBomDto>(strsql, new SqlParameter("@bomId", BomId)).ToList();
            }
        }
    }
}
