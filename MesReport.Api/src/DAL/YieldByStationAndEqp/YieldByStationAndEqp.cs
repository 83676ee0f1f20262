/*
 * Builds and runs a report of output counts per station and equipment. Station_capacity turns a
 * dynamic parameter object into four WHERE fragments, one per query family, because each family
 * reaches the date and workshop columns through different table aliases. It then either picks one
 * stage query by station code or unions all nine stage queries, and hands the SQL text to
 * mesModel.DynamicListFromSql. checkEmpty decides whether any filter was supplied, and SqlText
 * quotes each value spliced into the SQL.
 */
using System;

namespace Warehouse.DAL.YieldByStationAndEqp
{
    public class YieldByStationAndEqp
    {

        /// <summary>
        /// Returns true only when both date flags are exactly "N" and every listed text field is
        /// null or empty. A null flag is not "N", so it makes the result false. Several fields
        /// checked here, such as PalletNo or StockNo, are never used as filters below, yet setting
        /// any one of them still sends Station_capacity down the filtering branch.
        /// </summary>
        private bool checkEmpty(dynamic para)
        {
            if (para.StartDTFlg == "N" && para.EndDTFlg == "N" && string.IsNullOrEmpty(para.WorkShop) && string.IsNullOrEmpty(para.ModuleID) && string.IsNullOrEmpty(para.PalletNo) && string.IsNullOrEmpty(para.ContainerNo) && string.IsNullOrEmpty(para.WorkOrder) && string.IsNullOrEmpty(para.ProduceNotice) && string.IsNullOrEmpty(para.WareHouseNo) && string.IsNullOrEmpty(para.StockNo) && string.IsNullOrEmpty(para.Station) && string.IsNullOrEmpty(para.Banci))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns a value into text for a single-quoted SQL literal by doubling each apostrophe, so
        /// "a'b" becomes "a''b". A null value gives an empty string, which yields the literal ''.
        /// </summary>
        private static string SqlText(object value)
        {
            return value == null ? "" : value.ToString().Replace("'", "''");
        }


        /// <summary>
        /// 查生产数据
        /// </summary>
        public dynamic Station_capacity(dynamic para)
        {
            // The using block disposes the model after the query result has been returned.
            using (mesModel mes = new mesModel())
            {
                // strEqp serves the six workstation-visit queries, strEqp_R the IV query, strEqp_C
                // the EL query and strEqp_P the packing query. Each fragment begins with " and",
                // so it can follow an existing WHERE condition.
                string strEqp = "";
                string strEqp_R = "";
                string strEqp_C = "";
                string strEqp_P = "";
                string strWhere = "";
                //加入传入参数
                if (checkEmpty(para))
                {
                    // With no filters, the always-false 1=2 condition makes every query return no
                    // rows instead of scanning all history.
                    strEqp += " and 1=2    ";
                    strEqp_R += " and 1=2   ";
                    strEqp_C += " and 1=2   ";
                    strEqp_P += " and 1=2   ";
                }
                else
                {

                    // Only the exact string "Y" turns on a date bound. Any other flag value leaves
                    // that side of the range open.
                    if (para.StartDTFlg == "Y")
                    {
                        strEqp += " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";
                        strEqp_R += " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";
                        strEqp_C += " and a.wks_visit_date >= '" + SqlText(para.StartDateTime) + "'  ";
                        // The packing query filters on the pallet pack date held in alias b, not
                        // on a visit date.
                        strEqp_P += " and b.pack_date >= '" + SqlText(para.StartDateTime) + "'  ";
                    }
                    // The upper bound is inclusive, like the lower one. With both flags set, rows
                    // from StartDateTime through EndDateTime are kept.
                    if (para.EndDTFlg == "Y")
                    {
                        strEqp += " and a.wks_visit_date <= '" + SqlText(para.EndDateTime) + "' ";
                        strEqp_R += " and a.wks_visit_date  <= '" + SqlText(para.EndDateTime) + "'  ";
                        strEqp_C += " and a.wks_visit_date  <= '" + SqlText(para.EndDateTime) + "'  ";
                        strEqp_P += " and b.pack_date  <= '" + SqlText(para.EndDateTime) + "'  ";

                    }

                    // The workshop sits in alias b for the visit queries and in alias c for the
                    // IV, EL and packing queries, so the same value is written against different
                    // aliases.
                    if (!string.IsNullOrEmpty(para.WorkShop))
                    {
                        strEqp += " and b.area_code = '" + SqlText(para.WorkShop) + "'    ";
                        strEqp_R += " and c.area_code = '" + SqlText(para.WorkShop) + "'    ";
                        strEqp_C += " and c.area_code = '" + SqlText(para.WorkShop) + "'    ";
                        strEqp_P += " and c.area_code= '" + SqlText(para.WorkShop) + "'    ";
                    }

                }

                // Each visit query counts trace rows per workstation of one process code. The 设备,
                // 产量 and 车间 aliases give every branch the same column names, which lets the UNION
                // ALL line them up.
                string L10 = " SELECT   '焊接', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'M10'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                string L15 = " SELECT   '叠层', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'M15'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                string L30 = " SELECT   '层压', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'N30'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                string L45 = " SELECT   '装框', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'M45'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                string L50 = " SELECT   '清洗', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'N50'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                string L60 = " SELECT   '全检', b.wks_id 设备, count(*) 产量, b.area_code 车间 \r\n                          FROM mes_main.dbo.trace_workstation_visit a\r\n                          left join mes_main.dbo.config_workstation b\r\n                          on a.wks_id = b.wks_id\r\n                          where b.process_code = 'N60'" + strEqp + "  group by a.wks_id,b.wks_id,b.area_code ";
                // Counts serial numbers per packing workstation, keeping only pallets whose status
                // is above '0'. strEqp_P is joined directly to the trailing whitespace of the
                // status line, so it needs no extra separator.
                string L100 = "SELECT '包装', b.wks_id 设备, COUNT(a.serial_nbr) 产量, c.area_code  车间 \r\n                                  FROM[mes_main].[dbo].[assembly_status] a\r\n                              left join mes_main.dbo.pack_pallets b\r\n                                   on a.pallet_nbr = b.pallet_nbr\r\n                                   left join mes_main.dbo.config_workstation c\r\n                                   on b.wks_id = c.wks_id\r\n                                   where b.pallet_status > '0'\r\n                                   " + strEqp_P + "group by b.wks_id,c.area_code ";

                // The IV and EL queries take the workshop from the work order joined through
                // assembly_status. The leading "where 1=1" lets the optional fragment start with "
                // and".
                string L140 = "SELECT  \r\n                                'IV测试', a.wks_id 设备, count(*) 产量, c.area_code 车间\r\n                               FROM\r\n                                  mes_level2_iface.dbo.iv a\r\n                                left join mes_main.dbo.assembly_status b\r\n                               on a.serial_nbr = b.serial_nbr\r\n                                left join mes_main.dbo.wo_mfg c\r\n                                on b.workorder = c.workorder where 1=1 " + strEqp_R + " group by a.wks_id , c.area_code ";
                string L170 = "SELECT  \r\n                                'EL测试', a.wks_id 设备, count(*) 产量, c.area_code  车间 \r\n                               FROM   \r\n                                  mes_level2_iface.dbo.el a   \r\n                                left join mes_main.dbo.assembly_status b   \r\n                               on    a.serial_nbr = b.serial_nbr\r\n                                left join mes_main.dbo.wo_mfg c\r\n                                on b.workorder=c.workorder where 1=1 " + strEqp_C + " group by a.wks_id , c.area_code  ";

                // A non-empty Station also makes checkEmpty return false, so a single-station
                // query still receives its date and workshop filters.
                if (!string.IsNullOrEmpty(para.Station))
                {
                    switch (para.Station as string)
                    {
                        case "M10":
                            {
                                strWhere += L10;
                            }; break;

                        case "M15":
                            {
                                strWhere += L15;
                            }; break;


                        case "N30":
                            {
                                strWhere += L30;
                            }; break;

                        case "M45":
                            {
                                strWhere += L45;
                            }; break;

                        case "N50":
                            {
                                strWhere += L50;
                            }; break;

                        case "N60":
                            {
                                strWhere += L60;
                            }; break;

                        // Station codes are matched exactly and case-sensitively. The IV and EL
                        // queries have no case here and can only appear in the all-stations union.
                        case "P100":
                            {
                                strWhere += L100;
                            }; break;

                        // Any unrecognised code, or a Station that is not a string (so "as" gives
                        // null), falls back to the M10 query.
                        default:
                            {
                                strWhere += L10;
                            }; break;
                    }
                }
                else
                {
                    // UNION ALL keeps duplicate rows, and all nine branches return four columns in
                    // the same order, with the stage label first.
                    strWhere += L10 + " union all " + L15 + " union all " + L30 + " union all " + L45 + " union all " + L50 + " union all " + L140 + " union all " + L170 + " union all " + L60 + " union all " + L100;
                }

                // The SQL is passed as finished text, and the second argument is null, so every
                // value has already been spliced in through SqlText.
                return mes.DynamicListFromSql(strWhere, null);

            }
        }
    }
}
