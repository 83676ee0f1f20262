/*
 * Reads and writes the Wellalin batch, sub-batch, workstation, BOM and AGV status tables for the
 * service, always with parameterized queries. Every string value it binds is turned from null into
 * empty text first. Write methods return null on success and a message on failure, except
 * UpdateSubBatchAgvStatus, which returns empty text on success. InsertSubBatch needs the parent
 * row from CheckBatchInfo and calls QueryWoBomInfo itself. UpdateSubBatchAgvStatus takes the id
 * that CheckSubBatchAgvStatus hands out.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Wellalin
{
    /// <summary>
    /// 泉为应用数据访问。
    /// </summary>
    public class Accessor : AccessorBase
    {
        /// <summary>
        /// <para/>实例化数据访问类。
        /// </summary>
        public Accessor() : base() { }

        /// <summary>
        /// The service uses this form to point a second accessor at the factory's MES database.
        /// </summary>
        public Accessor(Apewer.Source.IDbClient source) : base(source) { }

        /// <summary>
        /// 根据母批号，查询母批信息
        /// </summary>
        /// <param name="batchNumber"></param>
        /// <returns></returns>
        public batches_OriginBatches CheckBatchInfo(string batchNumber)
        {
            // The table is fully qualified, so the query reaches mes_main on any connection. If
            // orig_batch_nbr repeats, the first row is returned; with no match the result is null.
            string sql = "select * from mes_main.dbo.batches_OriginBatches where orig_batch_nbr = @batchNumber";
            var parameters = new Dictionary<string, object> { { "@batchNumber", batchNumber ?? "" } };

            using (var query = Source.Query(sql, parameters))
            {
                if (query.Rows > 0)
                {
                    return query.Fill<batches_OriginBatches>().FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True only when the sub-batch exists under this same parent. The same lot number under
        /// another parent counts as absent, so the import inserts it instead of updating it.
        /// </summary>
        public bool CheckSubBatch(string subBatchNumber, string batchNumber)
        {
            string sql = "select * from mes_main.dbo.pack_material_lot where lot_nbr = @subBatchNumber and orig_batch_nbr= @batchNumber";
            var parameters = new Dictionary<string, object> { { "@subBatchNumber", subBatchNumber ?? "" }, { "@batchNumber", batchNumber ?? "" } };
            using (var query = Source.Query(sql, parameters))
            {
                if (query.Rows > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public string UpdateSubBatch(string subBatchNumber, string batchNumber, decimal count)
        {
            // Adds count to both the total and the remaining quantity in one statement. For
            // example, lot_qty 100 and lot_qty_remaining 40 with count 25 become 125 and 65. A
            // negative count subtracts.
            string sql = "update mes_main.dbo.pack_material_lot set lot_qty +=@count,lot_qty_remaining +=@count where lot_nbr=@subBatchNumber and orig_batch_nbr= @batchNumber";
            var parameters = new Dictionary<string, object> { { "@count", count }, { "@subBatchNumber", subBatchNumber ?? "" }, { "@batchNumber", batchNumber ?? "" } };

            var exe = Source.Execute(sql, parameters);

            if (!exe.Success)
            {
                return $"{subBatchNumber}：数据更新失败,执行脚本为：{sql}";
            }
            return null;
        }

        public string GetBatchWksId()
        {
            // Takes wks_id from the first workstation row with process code N05, or empty text
            // when no row matches.
            string sql = $"select * from mes_main.dbo.config_workstation where process_code = 'N05'";
            var query = Source.Query(sql);
            if(query.Rows<=0)
            {
                return "";
            }
            return query.Text(0,"wks_id");
        }

        public string InsertSubBatch(string subBatchNumber, string supplierCode, string wksId, decimal count, batches_OriginBatches batchInfo)
        {
            // batchInfo must not be null, because its work order and part number are read here
            // first.
            var bom = QueryWoBomInfo(batchInfo.workorder, batchInfo.part_nbr);
            // When no BOM row is found, serial_requirement is stored as 0.
            decimal serialRequirement = bom == null ? 0M : bom.serial_requirement;
            // The new lot starts with lot_qty and lot_qty_remaining both equal to count, takes
            // create_date from the server clock, and writes supplierCode into both supplier
            // columns.
            string sql = @"insert into mes_main.dbo.pack_material_lot (lot_nbr,lot_qty,create_date,part_nbr,supplier_lot,orig_batch_nbr,workorder,schedule_nbr,uom,lot_qty_remaining,serial_requirement,operator,wks_id,supplier_code,second_supplier_code) 
                                                            VALUES(@lot_nbr,@count,GETDATE(),@part_nbr,'',@orig_batch_nbr,@workorder,'N/A',@uom,@count,@serial_requirement,'AGV分批',@wks_id,@supplier_code,@supplier_code)";
            var parameters = new Dictionary<string, object>
            {
                { "@lot_nbr", subBatchNumber ?? "" },
                { "@count", count },
                { "@part_nbr", batchInfo.part_nbr ?? "" },
                { "@orig_batch_nbr", batchInfo.orig_batch_nbr ?? "" },
                { "@workorder", batchInfo.workorder ?? "" },
                { "@uom", batchInfo.uom ?? "" },
                { "@serial_requirement", serialRequirement },
                { "@wks_id", wksId ?? "" },
                { "@supplier_code", supplierCode ?? "" },
            };
            var exe = Source.Execute(sql, parameters);

            if (!exe.Success)
            {
                return $"{subBatchNumber}：数据插入失败，执行脚本为：{sql}";
            }
            return null;
        }

        /// <summary>
        /// 查询工单BOM信息
        /// </summary>
        /// <param name="wo"></param>
        /// <param name="matCode"></param>
        /// <returns></returns>
        public config_bom_mfg QueryWoBomInfo(string wo, string matCode)
        {
            // Both the work order and the part number must match; the first match is returned, or
            // null when nothing matches.
            string sql = "SELECT * from mes_main.dbo.config_bom_mfg where workorder=@wo and bom_part_nbr = @matCode";
            var parameters = new Dictionary<string, object> { { "@wo", wo ?? "" }, { "@matCode", matCode ?? "" } };
            using (var query = Source.Query(sql, parameters))
            {
                if (query.Rows > 0)
                {
                    return query.Fill<config_bom_mfg>().FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
        }

        public string CheckSubBatchAgvStatus(string agvCode, string subBatch, out long id)
        {
            // Set before the query so that every error path hands back 0.
            id = 0;
            // This table has no mes_main.dbo prefix, so it is found in whatever database the
            // client is connected to.
            string sql = "select * from agv_material_lot_agv where wks_id = @agvCode and lot_nbr = @subBatch";
            var parameters = new Dictionary<string, object> { { "@agvCode", agvCode ?? "" }, { "@subBatch", subBatch ?? "" } };

            using (var query = Source.Query(sql, parameters))
            {
                if (query.Rows <= 0)
                {
                    return "未找到对应子批和机台数据";
                }
                // Only status 2 passes; when several rows match, only the first one is checked.
                if (query.Int32(0, "status") != 2)
                {
                    return "该子批未叫料";
                }
                id = query.Int64(0, "Id");
                return null;
            }
        }

        /// <summary>
        /// DONE sets status 3 and ERROR sets status 1, each only for a row still at status 2, so a
        /// repeated report leaves a row that has already moved unchanged. The comparison is
        /// case-sensitive. Any other status builds no SQL and returns null.
        /// </summary>
        public string UpdateSubBatchAgvStatus(long id, string status)
        {
            string sql = string.Empty;
            if (status == "DONE")
            {
                sql = $"update agv_material_lot_agv set status = 3 where Id = {id} and status = 2";
            }
            if (status == "ERROR")
            {
                sql = $"update agv_material_lot_agv set status = 1 where Id = {id} and status = 2";
            }
            if (sql.NotEmpty())
            {
                var exe = Source.Execute(sql);
                if (!exe.Success)
                {
                    return "子批运输状态更新失败";
                }
                return "";
            }
            return null;
        }
    }
}
