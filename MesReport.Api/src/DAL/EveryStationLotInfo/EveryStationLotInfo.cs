/*
 * Builds and runs one SQL report of station passes for modules: for each process station it
 * returns a marker row, then the serial number, operator, area, shift, workstation and visit time
 * recorded there. Station_capacity turns the optional filters in para into four where-clause
 * fragments: one for the workstation-visit blocks, one each for the IV and EL interface tables,
 * and one for the packing query. It splices these fragments into per-station SELECT blocks, then
 * picks one block by station code or unions all nine when no station is given. checkEmpty decides
 * whether any filter is present, and SqlText prepares values for the quoted literals.
 */
using Apewer.Source;
using Apewer.Web.SQL;
using System;

namespace Warehouse.DAL.EveryStationLotInfo
{
    public partial class EveryStationLotInfo
    {
        /// <summary>
        /// Turns a value into text for a single-quoted SQL literal. Null gives an empty string and
        /// each ' is doubled, so O'Neil becomes O''Neil and the literal ends at its own closing
        /// quote.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// True when no filter this query applies is given: neither date flag is "Y" and the
        /// workshop, module, work order, shift and station are empty.
        /// </summary>
        private static bool checkEmpty(dynamic para)
        {
            // Station counts as a filter here. A request that names only a station skips the 1=2
            // guard and reads that station's whole history unfiltered.
            return (string)para.StartDTFlg != "Y" && (string)para.EndDTFlg != "Y" && string.IsNullOrEmpty((string)para.WorkShop) && string.IsNullOrEmpty((string)para.ModuleID) && string.IsNullOrEmpty((string)para.WorkOrder) && string.IsNullOrEmpty((string)para.Banci) && string.IsNullOrEmpty((string)para.Station);
        }

        /// <summary>
        /// Returns whatever DynamicListFromSql yields for the assembled text. Every block selects
        /// ten columns in the same order, which union all needs, and the column names come from the
        /// first select of the final text (EX, 站点 … IsEx, RowCount). Each block's first row is a
        /// marker with '+' in EX, the station label and 'false'/0 in IsEx/RowCount. Detail rows
        /// leave EX, IsEx and RowCount empty.
        /// </summary>
        public object Station_capacity(dynamic para)
        {
            // The model is disposed when the method leaves this block, after the query has run and
            // its result has been obtained.
            using (mesModel mes = new mesModel())
            {
                #region

                // sqlString feeds the five visit blocks and the 全检 block. sqlString_pack feeds the
                // packing block, sqlString_unionTest the IV block and sqlString_second the EL
                // block. Every fragment starts with " and", so it must follow an existing where
                // condition.
                string sqlString = string.Empty;
                string sqlString_pack = string.Empty;
                string sqlString_second = string.Empty;
                string sqlString_unionTest = string.Empty;

                // With no filters given, every fragment becomes a condition that is never true so
                // the query fetches only the header rows instead of the whole history.
                if (checkEmpty(para))
                {
                    // Each fragment is attached only to the second select of its block, after
                    // union all. So 1=2 removes the detail rows, while every block's marker row
                    // still comes back.
                    sqlString = sqlString + "  and 1=2 ";

                    sqlString_unionTest = sqlString_unionTest + "  and 1=2 ";

                    sqlString_second = sqlString_second + "  and 1=2 ";

                    sqlString_pack = sqlString_pack + "  and 1=2 ";
                }
                else
                {

                    //开始时间 组合
                    if (para.StartDTFlg == "Y")
                    {
                        // Dates are compared against quoted text. StartDateTime is inserted as
                        // given, so its format must be one the database can convert for the
                        // comparison. Packing rows are bounded by pack_date rather than by visit
                        // time.
                        sqlString = sqlString + " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";
                        //pack
                        sqlString_pack = sqlString_pack + " and a.pack_date >= '" + SqlText(para.StartDateTime) + "'  ";

                        // The IV and EL queries open their where clause with "1=1" for these
                        // fragments.
                        sqlString_unionTest = sqlString_unionTest + " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";

                        sqlString_second = sqlString_second + " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";

                    }
                    //结束时间 组合
                    if (para.EndDTFlg == "Y")
                    {
                        // Both bounds are inclusive. Setting only EndDTFlg to "Y" leaves the range
                        // open at the start, and setting only StartDTFlg leaves it open at the
                        // end.
                        sqlString = sqlString + " and a.wks_visit_date <= '" + SqlText(para.EndDateTime) + "' ";

                        sqlString_pack = sqlString_pack + " and a.pack_date  <= '" + SqlText(para.EndDateTime) + "'  ";

                        sqlString_unionTest = sqlString_unionTest + " and a.wks_visit_date  <= '" + SqlText(para.EndDateTime) + "'  ";

                        sqlString_second = sqlString_second + " and a.wks_visit_date  <= '" + SqlText(para.EndDateTime) + "'  ";

                    }


                    //区域
                    if (para.WorkShop != null && !string.IsNullOrEmpty((string)para.WorkShop))
                    {
                        // Visit, IV and EL blocks match the area of the workstation joined as g.
                        // The packing block has no g, so it uses c, the workstation of the pallet.
                        sqlString = sqlString + " and g.area_code = '" + SqlText(para.WorkShop) + "'    ";

                        sqlString_pack = sqlString_pack + " and c.area_code = '" + SqlText(para.WorkShop) + "'    ";

                        sqlString_second = sqlString_second + " and g.area_code = '" + SqlText(para.WorkShop) + "'    ";

                        sqlString_unionTest = sqlString_unionTest + " and g.area_code = '" + SqlText(para.WorkShop) + "'    ";
                    }

                    //序列号
                    if (para.ModuleID != null && !string.IsNullOrEmpty((string)para.ModuleID))
                    {
                        // The same serial-number condition goes into all four fragments, so every
                        // selected block narrows to that one module.
                        sqlString = sqlString + " and a.serial_nbr = '" + SqlText(para.ModuleID) + "'    ";

                        sqlString_pack = sqlString_pack + " and a.serial_nbr = '" + SqlText(para.ModuleID) + "'    ";

                        sqlString_second = sqlString_second + " and a.serial_nbr = '" + SqlText(para.ModuleID) + "'    ";

                        sqlString_unionTest = sqlString_unionTest + " and a.serial_nbr = '" + SqlText(para.ModuleID) + "'    ";
                    }

                    //订单号
                    if (para.WorkOrder != null && !string.IsNullOrEmpty((string)para.WorkOrder))
                    {
                        // The visit blocks compare the workorder column of assembly_status. The
                        // other fragments compare WorkOrder_ID on alias b, which in the IV and EL
                        // queries is assembly_status and in the packing query is pack_pallets.
                        sqlString = sqlString + " and b.workorder = '" + SqlText(para.WorkOrder) + "'    ";

                        sqlString_unionTest = sqlString_unionTest + " and b.WorkOrder_ID = '" + SqlText(para.WorkOrder) + "'    ";

                        sqlString_second = sqlString_second + " and b.WorkOrder_ID = '" + SqlText(para.WorkOrder) + "'    ";

                        sqlString_pack = sqlString_pack + " and b.WorkOrder_ID = '" + SqlText(para.WorkOrder) + "'    ";
                    }

                    //班次
                    if (para.Banci != null && !string.IsNullOrEmpty((string)para.Banci))
                    {
                        // The shift is matched by its description text from df_shift_type, not by
                        // its shift_type key.
                        sqlString = sqlString + " and h.descriptions = '" + SqlText(para.Banci) + "'    ";

                        // The IV and EL queries join no shift table, so a shift filter empties
                        // their detail rows instead of matching them. The packing block filters on
                        // the pallet's shift through h.
                        sqlString_unionTest = sqlString_unionTest + " and 1=2   ";

                        sqlString_second = sqlString_second + " and 1=2   ";

                        sqlString_pack = sqlString_pack + " and h.descriptions = '" + SqlText(para.Banci) + "'    ";

                    }


                }


                //站点判断
                string typeSql = string.Empty;
                // Welding block (焊接) covers visits at workstations whose process code is M10. The
                // group by collapses visit rows that repeat every listed column into one row. The
                // operator is shown as username|nickname.
                string card = @" select '+' EX ,'焊接' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'焊接' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'M10'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";


                // This block has the same shape as welding but uses process code M15. The 层压, 装框
                // and 清洗 blocks below differ only in label and code (N30, M45, N50).
                string first = @" select '+' EX ,'叠层' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'叠层' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'M15'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";

                string third = @" select '+' EX ,'层压' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'层压' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'N30'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";

                string sixth = @" select '+' EX ,'装框' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'装框' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'M45'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";


                string seventh = @" select '+' EX ,'清洗' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'清洗' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'N50'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";


                // IV test block read from mes_level2_iface.dbo.iv. It has no operator or shift
                // join, so those columns are empty strings, and its filters follow "where 1=1".
                string defaut = @" select '+' EX ,'IV' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount' 
                      union all
                      SELECT '' as 序号,'IV' 站点, a.serial_nbr, '' as 操作人员 ,g.area_code,'' as banci,a.wks_id ,a.wks_visit_date,'',''
                      FROM mes_level2_iface.dbo.iv a
                      left join mes_main.dbo.assembly_status b
                      on a.serial_nbr = b.serial_nbr
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                       where 1=1 " + sqlString_unionTest;

                // EL block, built the same way as the IV block but fed by sqlString_second. Both
                // fragments receive identical conditions, including the 1=2 that a shift filter
                // adds.
                string defaut2 = @" select '+' EX ,'EL' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount' 
                      union all
                      SELECT '' as 序号,'EL' 站点, a.serial_nbr, '' as 操作人员 ,g.area_code,'' as banci,a.wks_id ,a.wks_visit_date,'',''
                      FROM mes_level2_iface.dbo.el a
                      left join mes_main.dbo.assembly_status b
                      on a.serial_nbr = b.serial_nbr
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                      where 1=1 " + sqlString_second;


                // Full-inspection block (全检) with process code N60. It shares sqlString with the
                // other visit blocks, so all of them always carry the same filters.
                string defaut3 = @" select '+' EX ,'全检' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                     union all
                     SELECT '' as 序号,'全检' 站点, a.serial_nbr,a.operator+'|' + f.nickname as 操作人员
                     ,g.area_code,h.descriptions,a.wks_id ,a.wks_visit_date,'',''
                     FROM mes_main.dbo.trace_workstation_visit a
                     left join mes_main.dbo.assembly_status b
                     on a.serial_nbr = b.serial_nbr
                     left join mes_auth.dbo.df_user f
                     on a.operator = f.username
                     left join mes_main.dbo.config_workstation g
                     on a.wks_id = g.wks_id
                     left join mes_main.dbo.df_shift_type h
                     on a.shift_type = h.shift_type
                     where g.process_code = 'N60'" + sqlString + "group by a.serial_nbr,a.operator,f.nickname,g.area_code,a.wks_id,a.wks_visit_date,h.descriptions";

                // Packing block, starting from assembly_status. A serial is listed once its pallet
                // has pallet_status > '0'. The area, workstation and shift come from the pallet
                // record, pack_date serves as the time, and the operator column is empty. Because
                // the grouping also includes pallet, work order and product code, rows differing
                // only in those stay separate.
                string four = @"select '+' EX ,'包装' 站点,'' 序列号,'' 操作人员,'' 车间,'' 班次,'' 设备,'' 过站时间,'false' IsEx,0 'RowCount'
                      union all
                     SELECT '' as 序号,'包装' 站点, a.serial_nbr,'' as 操作人员 ,c.area_code,h.descriptions,b.wks_id ,a.pack_date,'',''
                                  FROM[mes_main].[dbo].[assembly_status] a
                              left join mes_main.dbo.pack_pallets b
                                   on a.pallet_nbr = b.pallet_nbr
                                   left join mes_main.dbo.config_workstation c
                                   on b.wks_id = c.wks_id
                                    left join mes_main.dbo.df_shift_type h

                                    on b.shift_type = h.shift_type
                                   where b.pallet_status > '0'" + sqlString_pack + @"
                                   group by b.wks_id,c.area_code ,a.serial_nbr,a.pallet_nbr,a.workorder,a.product_code,a.pack_date,h.descriptions
                                   ";

                // A non-empty Station picks one block by its process code. IV and EL have no code
                // in this chain, so they appear only in the combined query.
                if (!string.IsNullOrEmpty((string)para.Station))
                {
                    if ((string)para.Station == "M10")
                    {
                        typeSql = card;
                    }
                    else if ((string)para.Station == "M15")
                    {
                        typeSql = first;
                    }
                    else if ((string)para.Station == "N30")
                    {
                        typeSql = third;
                    }
                    else if ((string)para.Station == "M45")
                    {
                        typeSql = sixth;
                    }
                    else if ((string)para.Station == "N50")
                    {
                        typeSql = seventh;
                    }

                    else if ((string)para.Station == "N60")
                    {
                        typeSql = defaut3;
                    }
                    else if ((string)para.Station == "P100")
                    {
                        typeSql = four;
                    }

                    else
                    {
                        // An unrecognised station code falls back to the welding block. For
                        // example, Station "X1" returns the M10 results.
                        typeSql = card;
                    }
                }
                else
                {
                    // With no station given, all nine blocks are joined in this fixed order, each
                    // with its own marker row: 焊接, 叠层, 层压, 装框, 清洗, IV, EL, 全检, 包装.
                    typeSql = card + " union all " + first + " union all " + third
                        + " union all " + sixth + " union all " + seventh + " union all " + defaut + " union all " + defaut2 + " union all " + defaut3 + " union all " + four;
                }
                #endregion

                // The whole text runs as one statement with no parameters passed. Filter values
                // are already inlined as literals.
                return mes.DynamicListFromSql(typeSql, null);
            }
        }


    }
}
