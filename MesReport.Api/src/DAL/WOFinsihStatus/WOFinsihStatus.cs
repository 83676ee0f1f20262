/*
 * Read-only report queries against the MES databases. Each public method opens its own mesModel,
 * builds a SQL string from its filter arguments, runs it through DynamicListFromSql or SqlQuery,
 * and returns the rows as a list. No state is kept between calls. Most filters are optional: a
 * null or empty value leaves its clause out, and a "where 1=1" start lets each clause be appended
 * with "and". Values inlined between quotes go through EscapeSql or EscapeSqlList first, while
 * GetDemotion and the separator-line lookups pass values as named parameters instead.
 */
using Apewer;
using Newtonsoft.Json;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Warehouse.DAL.WOFinsihStatus
{
    /// <summary>
    /// Holds no fields, so one instance can serve any number of calls and nothing carries over from
    /// one query to the next.
    /// </summary>
    public class WOFinsihStatus
    {
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubling each single quote keeps the value inside a '...' literal, for example AB'C
            // becomes AB''C. Null comes back as null, and string concatenation later turns it into
            // an empty piece.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 转义以 ',' 分隔的多值SQL字符串中每一项的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlList(string value)
        {
            // The input is read as items joined by the three-character separator ',' (quote,
            // comma, quote), which callers wrap in (' and ') to form an IN list. Splitting on that
            // separator, escaping each item and rejoining keeps the separators unchanged. For
            // example A','B'C becomes A','B''C, which still reads as the two items A and B'C. A
            // value with no separator is escaped as one item.
            return value == null ? null : string.Join("','", value.Split(new[] { "','" }, StringSplitOptions.None).Select(EscapeSql));
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public List<dynamic> N30Pos2(string sql)
        {
            using (var model = new mesModel())
            {
                // Runs the caller's SQL text as given, with no parameter dictionary.
                var data = model.DynamicListFromSql(sql, null);
                if (data.Count == 0)
                {
                    // An empty result gives null rather than an empty list, so callers must check
                    // for null before using the rows.
                    return null;
                }
                if (data.Count < 1)
                {
                    return null;
                }
                TextSet set = new TextSet(false);
                return data;
            }
        }
        /// <summary>
        /// 获取工单完结情况数据(汇总、详情)
        /// </summary>
        /// <param name="wo">工单号</param>
        /// <param name="sales">订单号</param>
        /// <param name="customer">客户</param>
        /// <returns></returns>
        public List<dynamic> QueryInfo(string wo, string sales, string customer, string bt, string et)
        {
            using (var model = new mesModel())
            {
                // All five procedure arguments are sent on every call. An empty filter is sent as
                // N'', so the procedure always sees an empty string and never a missing argument.
                string sql = @"exec mes_main.dbo.prWOFinishStatus ";
                sql += String.IsNullOrEmpty(wo) ? " @wo=N''" : " @wo =N'" + EscapeSql(wo) + "'";
                sql += String.IsNullOrEmpty(sales) ? " ,@sales=N''" : " ,@sales=N'" + EscapeSql(sales) + "'";
                sql += String.IsNullOrEmpty(customer) ? " ,@customer=N''" : " ,@customer=N'" + EscapeSql(customer) + "'";
                // The date range is sent only when both ends are present. If only one end is
                // given, both are sent empty.
                if (!string.IsNullOrEmpty(bt) && !string.IsNullOrEmpty(et))
                {
                    sql += " ,@bt=N'" + EscapeSql(bt) + "',@et=N'" + EscapeSql(et) + "'";
                }
                else
                {
                    sql += " ,@bt=N'',@et=N''";
                }
                // ToList copies the rows into a list while the model is still open, before the
                // using block disposes it.
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取工单等级选项
        /// </summary>
        /// <param name="workOrder"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        public List<dynamic> GetGradeOption(string workOrder, string customer)
        {
            using (var model = new mesModel())
            {
                // Grades reach work orders through the customer, so the result is the set of
                // grades configured for the customers of the matched orders. With no filter at
                // all, every configured grade is returned, including grades of customers that have
                // no work order.
                string sql = " select distinct(final_grade) from mes_main.dbo.config_finalgrade a\r\n" +
                                "                                left join mes_main.dbo.wo_mfg b on b.customer = a.customer\r\n" +
                                "                                where 1 = 1";
                if (!string.IsNullOrEmpty(workOrder))
                {
                    // A comma-separated string becomes OR terms: W1,W2 gives (b.workorder = 'W1'
                    // or b.workorder = 'W2'). Escaping runs before Replace, so the quotes that
                    // Replace adds are not doubled.
                    sql += " and (b.workorder = '" + EscapeSql(workOrder).Replace(",", "' or b.workorder = '") + "')";
                }
                if (!string.IsNullOrEmpty(customer))
                {
                    sql += " and b.customer = '" + EscapeSql(customer) + "'";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取工单等级选项
        /// </summary>
        /// <param name="workOrderList"></param>
        /// <param name="customer"></param>
        /// <returns></returns>
        public List<dynamic> GetGradeOption(List<string> workOrderList, string customer)
        {
            using (var model = new mesModel())
            {
                string sql = " select distinct(final_grade) from mes_main.dbo.config_finalgrade a\r\n" +
                                "                                left join mes_main.dbo.wo_mfg b on b.customer = a.customer\r\n" +
                                "                                where 1 = 1";
                // Any() throws on a null list. An empty list leaves out the work-order filter.
                if (workOrderList.Any())
                {
                    // Builds the body of an IN list. For example [W1, W2] gives W1','W2, and the
                    // surrounding quotes make it ('W1','W2').
                    string conditions = string.Join("','", workOrderList.Select(w => EscapeSql(w)));
                    sql += " and b.workorder IN ('" + conditions + "') ";
                }
                if (!string.IsNullOrEmpty(customer))
                {
                    sql += " and b.customer = '" + EscapeSql(customer) + "'";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取工单选项
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetWorkorderOption()
        {
            using (var model = new mesModel())
            {
                // Only work orders whose wo_status is 'O' are offered.
                string sql = @"
                SELECT workorder
                FROM mes_main.dbo.wo_mfg
                WHERE wo_status = 'O'
                ";

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 查询汇总数据
        /// </summary>
        /// <param name="workOrderList"></param>
        /// <param name="customer"></param>
        /// <param name="saleOrder"></param>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <returns></returns>
        public List<dynamic> GetShowData(List<string> workOrderList, string customer, string saleOrder, string bt, string et)
        {
            using (var model = new mesModel())
            {
                // Two filter strings are needed because the outer base query names the work order
                // table wo, while the per-order subqueries name their source a.
                string condition = string.Empty;
                string conditionForWo = string.Empty;
                if (workOrderList.Any())
                {
                    // The sales order and customer filters go only into condition. The joined
                    // subqueries are narrowed by work order alone, and their rows for other orders
                    // drop out when they are joined to a.
                    condition += " and (wo.workorder ='" + string.Join("' or wo.workorder ='", workOrderList.Select(w => EscapeSql(w))) + "') ";
                    // In subqueries b, c and d this text lands in a left join's on clause, so it
                    // does not remove rows. Serials that fail it group under a null work order,
                    // which never matches a.workorder. In e and f it sits in a where clause. With
                    // an empty list both strings stay empty and the subqueries cover every order.
                    conditionForWo += "  and (a.workorder ='" + string.Join("' or a.workorder ='", workOrderList.Select(w => EscapeSql(w))) + "')";
                }

                if (!string.IsNullOrEmpty(saleOrder))
                {
                    condition += " and wo.sale_order = '" + EscapeSql(saleOrder) + "' ";
                }

                if (!string.IsNullOrEmpty(customer))
                {
                    condition += " and wo.customer = '" + EscapeSql(customer) + "' ";
                }

                // Gives one row per matching order. a counts distinct serials as smNumber. b turns
                // per-process distinct serial counts into columns: if order W1 has M10=5 and
                // N30=3, case gives rows (5,0,…) and (0,…,3,…), and max per order yields m10=5,
                // n30=3. c counts IV rows with max and min pmax. d does the same pivot for EL,
                // adding QEL and MEL into qelcount. e sums serials with status 'S' and serials
                // with a pallet. f sums pallet_qty for pallets whose latest stock-in log row has
                // status 2, 3 or 4.
                string sql = "select \r\n" +
                             "    a.*, b.m10 hjNumber, b.m15 dcNumber, b.n30 cyNumber, b.n40 cyhjNumber, b.m45 zkNumber, b.n60 qjNumber, c.ivcount ivCount, c.pmax pmax, c.pmin pmin, d.qelcount qelNumber,d.helcount helNumber, e.scrap scrapNumber,e.pack bzNumber,f.packqty\r\n" +
                             "from (\r\n" +
                             "    select wo.create_date,\r\n" +
                             "        ds.source_desc customer,\r\n" +
                             "        dsoem.source_desc oemCustomer,\r\n" +
                             "        wo.sale_order,\r\n" +
                             "        wo.workorder,\r\n" +
                             "        wo.product_code,\r\n" +
                             "        wo.plan_qty,\r\n" +
                             "        COUNT(distinct(asData.serial_nbr)) smNumber\r\n" +
                             "    from mes_main.dbo.wo_mfg wo\r\n" +
                             "      left join mes_main.dbo.df_source ds on ds.source_value = wo.customer\r\n" +
                             "      left join mes_main.dbo.df_source dsoem on dsoem.source_value = wo.OEMcustomer\r\n" +
                             "      left join mes_main.dbo.assembly_status asData on wo.workorder = asData.workorder\r\n" +
                             "\t\t\twhere 1=1 " + condition + "\r\n" +
                             "    group by wo.create_date,ds.source_desc, dsoem.source_desc,wo.sale_order,wo.workorder,wo.product_code,wo.plan_qty\r\n" +
                             ") a\r\n" +
                             "-- 追加各流程过站\r\n" +
                             "left join (\r\n" +
                             "    select x.workorder, max(x.m10) as m10, max(x.m15) as m15, max(x.n30) as n30, max(x.n40) as n40, max(x.m45) as m45, max(x.n60) as n60\r\n" +
                             "    from (\r\n" +
                             "        select\r\n" +
                             "            x.workorder,\r\n" +
                             "            case when x.process_code = 'M10' then x.count else 0 end as m10,\r\n" +
                             "            case when x.process_code = 'M15' then x.count else 0 end as m15,\r\n" +
                             "            case when x.process_code = 'N30' then x.count else 0 end as n30,\r\n" +
                             "            case when x.process_code = 'N40' then x.count else 0 end as n40,\r\n" +
                             "            case when x.process_code = 'M45' then x.count else 0 end as m45,\r\n" +
                             "            case when x.process_code = 'N60' then x.count else 0 end as n60\r\n" +
                             "        from (\r\n" +
                             "            select a.workorder, w.process_code, count(distinct(t.serial_nbr)) as count\r\n" +
                             "            from trace_workstation_visit t\r\n" +
                             "            left join config_workstation w on w.wks_id = t.wks_id\r\n" +
                             "            left join assembly_status a on t.serial_nbr = a.serial_nbr " + conditionForWo + "\r\n" +
                             "            group by a.workorder, w.process_code\r\n" +
                             "        ) x\r\n" +
                             "        group by x.workorder, x.process_code, x.count\r\n" +
                             "    ) x\r\n" +
                             "    group by x.workorder\r\n" +
                             ") b on b.workorder = a.workorder\r\n" +
                             "\r\n" +
                             "-- 追加 IV\r\n" +
                             "left join (\r\n" +
                             "    select a.workorder, count(*) as ivcount, max(iv.pmax) as pmax, min(iv.pmax) as pmin\r\n" +
                             "    from mes_level2_iface.dbo.iv iv\r\n" +
                             "    left join assembly_status a on iv.serial_nbr = a.serial_nbr " + conditionForWo + "\r\n" +
                             "    group by a.workorder\r\n" +
                             ") c on c.workorder = a.workorder\r\n" +
                             "\r\n" +
                             "-- 追加 EL\r\n" +
                             "left join (\r\n" +
                             "    select x.workorder, max(x.qelcount) as qelcount, max(x.helcount) as helcount\r\n" +
                             "    from (\r\n" +
                             "        select\r\n" +
                             "            x.workorder,\r\n" +
                             "            case when x.process_code = 'QEL' or x.process_code = 'MEL' then x.count else 0 end as qelcount,\r\n" +
                             "            case when x.process_code = 'HEL' then x.count else 0 end as helcount\r\n" +
                             "        from (\r\n" +
                             "            select a.workorder, el.process_code, count(*) as count\r\n" +
                             "            from mes_level2_iface.dbo.el el\r\n" +
                             "            left join assembly_status a on el.serial_nbr = a.serial_nbr " + conditionForWo + "\r\n" +
                             "            group by a.workorder, el.process_code\r\n" +
                             "        ) x\r\n" +
                             "        group by x.workorder, x.process_code, x.count\r\n" +
                             "    ) x\r\n" +
                             "    group by x.workorder\r\n" +
                             ") d on d.workorder = a.workorder\r\n" +
                             "\r\n" +
                             "-- 追加生码、报废、包装数量\r\n" +
                             "left join (\r\n" +
                             "    select x.workorder, sum(x.scrap) as scrap, sum(x.pack) as pack\r\n" +
                             "    from (\r\n" +
                             "        select\r\n" +
                             "            workorder,\r\n" +
                             "            case when serial_status = 'S' then 1 else 0 end as scrap,\r\n" +
                             "            case when pallet_nbr is null or pallet_nbr = '' then 0 else 1 end as pack\r\n" +
                             "        from assembly_status a where 1=1 " + conditionForWo + "\r\n" +
                             "    ) x\r\n" +
                             "    group by x.workorder\r\n" +
                             ") e on e.workorder = a.workorder\r\n" +
                             "-- 追加入库数量\r\n" +
                             "left join ( select SUM(a.pallet_qty) as packqty,a.workorder from mes_main.dbo.pack_pallets a\r\n" +
                             "inner join(select b.palletno from (select MAX(id) as id from wh.dbo.tstockinlog where status in('2', '3', '4') group by palletno) ids left join wh.dbo.tstockinlog b on b.id = ids.id  ) pallets\r\n" +
                             " on a.pallet_nbr = pallets.palletno\r\n" +
                             "where 1=1 " + conditionForWo + "\r\n" +
                             "group by a.workorder) f on f.workorder = a.workorder";

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取功率等级汇总数据
        /// </summary>
        /// <param name="workOrder"></param>
        /// <param name="bt"></param>
        /// <param name="et"></param>
        /// <returns></returns>
        public List<dynamic> GetGradeData(string workOrder, string bt, string et)
        {
            using (var model = new mesModel())
            {
                // Counts serials per final_grade for one order. ISNULL maps null to '', so serials
                // whose el_grade is null or empty are both left out of the counts.
                string sql = " select final_grade, COUNT(1) gradeCount from mes_main.dbo.assembly_status where workorder = '" + EscapeSql(workOrder) + "' and ISNULL(el_grade, '')  <> ''  ";
                sql += " Group by final_grade";
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Lists the serials behind one count from GetGradeData. It uses the same order and the
        /// same non-empty el_grade test, narrowed to a single final_grade.
        /// </summary>
        public List<dynamic> GetWOGradeDetail(string workOrder, string final_grade, string bt, string et)
        {
            using (var model = new mesModel())
            {
                string sql = " select  serial_nbr,workorder,product_code,power_grade,current_grade,pallet_nbr,exterior_grade,el_grade,final_grade from mes_main.dbo.assembly_status where workorder = '" + EscapeSql(workOrder) + "' and ISNULL(el_grade, '')  <> '' and final_grade ='" + EscapeSql(final_grade) + "'";
                // The pack_date window is applied only when both bounds are given. bt is inclusive
                // and et is exclusive, so a window from one midnight to the next covers exactly
                // one day.
                if (!string.IsNullOrEmpty(bt) && !string.IsNullOrEmpty(et))
                {
                    sql += " and pack_date >= '" + EscapeSql(bt) + "' and pack_date < '" + EscapeSql(et) + "' ";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取生产线体选项
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetLineOption()
        {
            using (var model = new mesModel())
            {
                // Only lines with active_flag = 1 are returned.
                string sql = "select * from mes_main.dbo.df_lines where active_flag = 1";
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取分选线体选项
        /// </summary>
        /// <returns></returns>
        public List<dynamic> GetSeparatorLineOption()
        {
            using (var model = new mesModel())
            {
                string sql = "select * from mes_level2_iface.dbo.separator_lines where active_flag = 1";
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取车间的分选线体选项（车间为空时不限）
        /// </summary>
        public List<dynamic> GetSeparatorLineOptionCJ(string areaCode)
        {
            using (var model = new mesModel())
            {
                // The test @area = '' lets one statement cover both cases. An empty area matches
                // every active separator line, and any other value keeps only the lines of that
                // area.
                string sql = "select * from mes_level2_iface.dbo.separator_lines where active_flag = 1 and (@area = '' or area_code = @area)";
                // A null areaCode is sent as "", so null and empty both mean no area filter.
                return model.DynamicListFromSql(sql, new Dictionary<string, object> { { "@area", areaCode ?? "" } }).ToList();
            }
        }

        /// <summary>
        /// 获取分选线体的分选位置选项（线体为空时不限）
        /// </summary>
        public List<dynamic> getLocationOption(string line)
        {
            using (var model = new mesModel())
            {
                // Works like the area filter above: a null or empty line returns the active
                // positions of every line. Rows are sorted by return_value.
                string sql = "select * from mes_level2_iface.dbo.separator_positions where active_flag = 1 and (@line = '' or line_id = @line) order by return_value";
                return model.DynamicListFromSql(sql, new Dictionary<string, object> { { "@line", line ?? "" } }).ToList();
            }
        }

        /// <summary>
        /// 降级明细：QC 扣留（H）的组件，扣留时的外观、EL 等级与此前的等级，其不良，最终等级，与扣留、放行（RL）的时间和人员；
        /// 按车间、线别（扣留机台的）、工单、组件（控制器拼好的列表）、扣留时间、最终等级与班次筛选。
        /// </summary>
        public List<dynamic> GetDemotion(string areaCode, string lineId, List<string> workOrderList, string serialNbr, string beginTime, string endTime, string grade, string shiftType)
        {
            using (var model = new mesModel())
            {
                // Each And/AndIn call is given the shared ps dictionary, a column, an operator or
                // list, and a parameter name, and its returned text is concatenated into where.
                // The same ps is passed with the final SQL, so the names in the text resolve
                // against it. serialNbr first goes through SqlParameters.Unquote before it reaches
                // AndIn.
                var ps = new Dictionary<string, object>();
                var where = ps.And("c.area_code", "=", "area", areaCode) + ps.And("c.line_id", "=", "line", lineId) + ps.AndIn("s.workorder", "wo", workOrderList)
                    + ps.AndIn("h.serial_nbr", "sn", SqlParameters.Unquote(serialNbr)) + ps.And("h.create_date", ">=", "bt", beginTime) + ps.And("h.create_date", "<=", "et", endTime)
                    + ps.And("s.final_grade", "=", "grade", grade);
                // A shift with is_nextday = 1 wraps past midnight, so the hold's time of day must
                // be at or after shift_time OR before end_time. Otherwise it must lie between the
                // two. Example: a 20:00:00–08:00:00 wrapping shift matches 23:15:00 and 03:40:00
                // but not 12:00:00. Style 108 gives fixed-width hh:mm:ss, so comparing these as
                // text orders the times correctly.
                if (!string.IsNullOrEmpty(shiftType))
                {
                    where += " and exists (select 1 from mes_main.dbo.df_shift_type st where st.shift_type = @shift and (case when st.is_nextday = 1 then (convert(varchar(8), h.create_date, 108) >= st.shift_time or convert(varchar(8), h.create_date, 108) < st.end_time) else (convert(varchar(8), h.create_date, 108) >= st.shift_time and convert(varchar(8), h.create_date, 108) < st.end_time) end))";
                    // @shift is added only together with the clause that refers to it.
                    ps["@shift"] = shiftType;
                }
                // One row per H visit. oexGrade and oelGrade come from the serial's latest
                // qc_visit strictly before the hold; max picks one value when several share that
                // time, and the result is '' when there is none. r is the first RL visit after the
                // hold, so rlTime and rlName are null while the serial is still held. Names fall
                // back to the raw operator when no user matches. The defects join repeats a hold
                // once per defect recorded at the same workstation.
                string sql = @"select w.sale_order, s.workorder, h.serial_nbr, isnull(h.exterior_grade, '') as exGrade, isnull(h.el_grade, '') as elGrade,
  isnull((select max(p.exterior_grade) from mes_main.dbo.qc_visit p where p.serial_nbr = h.serial_nbr and p.create_date = (select max(q.create_date) from mes_main.dbo.qc_visit q where q.serial_nbr = h.serial_nbr and q.create_date < h.create_date)), '') as oexGrade,
  isnull((select max(p.el_grade) from mes_main.dbo.qc_visit p where p.serial_nbr = h.serial_nbr and p.create_date = (select max(q.create_date) from mes_main.dbo.qc_visit q where q.serial_nbr = h.serial_nbr and q.create_date < h.create_date)), '') as oelGrade,
  isnull(s.final_grade, '') as finalGrade, isnull(s.final_grade, '') as final_grade,
  isnull(g.defect_group_desc, '') as defect_group_desc, isnull(t.defect_type_desc, '') as defect_type_desc, isnull(d.defect_position, '') as defect_position, isnull(d.remark, '') as remark,
  r.create_date as rlTime, isnull(ru.nickname, r.operator) as rlName, h.create_date as hTime, isnull(hu.nickname, h.operator) as hName, isnull(p.descriptions, '') as processName
from mes_main.dbo.qc_visit h
join mes_main.dbo.assembly_status s on s.serial_nbr = h.serial_nbr
left join mes_main.dbo.wo_mfg w on w.workorder = s.workorder
left join mes_main.dbo.config_workstation c on c.wks_id = h.wks_id
left join mes_main.dbo.df_processes p on p.process_code = c.process_code
left join mes_main.dbo.defects d on d.serial_nbr = h.serial_nbr and d.wks_id = h.wks_id
left join mes_main.dbo.config_defect_type t on t.defect_type_id = d.defect_type_id
left join mes_main.dbo.config_defect_group g on g.defect_group_id = t.defect_group_id
left join mes_main.dbo.qc_visit r on r.serial_nbr = h.serial_nbr and r.visit_type = 'RL' and r.create_date = (select min(x.create_date) from mes_main.dbo.qc_visit x where x.serial_nbr = h.serial_nbr and x.visit_type = 'RL' and x.create_date > h.create_date)
left join mes_auth.dbo.df_user hu on hu.username = h.operator
left join mes_auth.dbo.df_user ru on ru.username = r.operator
where h.visit_type = 'H'" + where + @"
order by h.create_date desc";
                // Rows come newest hold first.
                return model.DynamicListFromSql(sql, ps).ToList();
            }
        }

        /// <summary>
        /// IV生产明细
        /// </summary>
        /// <param name="serialNbr"></param>
        /// <param name="palletNbr"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<dynamic> GetIVProduction(string serialNbr, string palletNbr, string beginTime, string endTime)
        {
            using (var model = new mesModel())
            {
                // Starts from pallets, so serials that are not on a pallet never appear. A serial
                // with several iv rows or several security-code rows appears once for each
                // combination.
                string sql = @"select a.pallet_nbr,a.final_grade,a.power_grade,a.current_grade,a.product_code,
                                b.serial_nbr,b.el_grade,b.exterior_grade,
	                            c.pmax,c.voc,c.isc,c.vpm,c.ipm,c.ff,c.eff,c.wks_visit_date,
	                            d.qrCode
                            from mes_main.dbo.pack_pallets a
                            left join mes_main.dbo.assembly_status b on a.pallet_nbr = b.pallet_nbr
                            left join[mes_level2_iface].[dbo].[iv] c on b.serial_nbr = c.serial_nbr
                            left join[mes_main].[dbo].[wks_SerialSecurityCode_Log] d on b.serial_nbr = d.serial_nbr 
                            where 1=1";
                // Each time bound works on its own. beginTime is inclusive on the pallet's
                // pack_date, and endTime is exclusive.
                if (!string.IsNullOrEmpty(beginTime))
                {
                    sql += " and  a.pack_date >= '" + EscapeSql(beginTime) + "'";
                }
                if (!string.IsNullOrEmpty(endTime))
                {
                    sql += " and a.pack_date < '" + EscapeSql(endTime) + "'";
                }
                if (!string.IsNullOrEmpty(serialNbr))
                {
                    // serialNbr is read as items joined by ',' (quote, comma, quote). For example
                    // S1','S2 gives in ('S1','S2'), and each item is escaped separately.
                    sql += " and b.serial_nbr in ('" + EscapeSqlList(serialNbr) + "')";
                }
                if (!string.IsNullOrEmpty(palletNbr))
                {
                    // Same list format as serialNbr, here applied to pallet numbers.
                    sql += " and a.pallet_nbr in ('" + EscapeSqlList(palletNbr) + "')";
                }
                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取生产物料明细(主表)
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="OrderNbr"></param>
        /// <param name="WorkOrder"></param>
        /// <param name="PartNbr"></param>
        /// <returns></returns>
        public List<dynamic> GetMaterialInventoryMain(string areaCode, string OrderNbr, string WorkOrder, string PartNbr)
        {
            using (var model = new mesModel())
            {
                // Sums the issued, surplus and used quantities per work order and part. part_type
                // and both descriptions are also in the group by, so one part number under two
                // part types gives two rows.
                string sql = @"
                select c.descriptions area, a.workorder, a.part_nbr partnbr, d.descriptions parttype, sum(a.originIssue_qty) originIssueqty, SUM(a.surplus_qty) surplusqty, SUM(a.used_qty)usedqty 
                from  mes_main.dbo.batches_OriginBatches a
                left join mes_main.dbo.New_WorkOrder_info b on a.workorder = b.workorder
                left join mes_main.dbo.df_areas c on b.area_code = c.area_code
                left join mes_level4_iface.dbo.df_part_type d on a.part_type = d.part_type
                where 1=1
                ";
                if (!string.IsNullOrEmpty(WorkOrder))
                {
                    sql += " and a.workorder = '" + EscapeSql(WorkOrder) + "'";
                }
                // The area and sales order filters test b, so when either one is used, batches
                // whose order has no New_WorkOrder_info row drop out.
                if (!string.IsNullOrEmpty(areaCode))
                {
                    sql += " and b.area_code = '" + EscapeSql(areaCode) + "'";
                }
                if (!string.IsNullOrEmpty(OrderNbr))
                {
                    sql += " and b.sale_order = '" + EscapeSql(OrderNbr) + "'";
                }
                if (!string.IsNullOrEmpty(PartNbr))
                {
                    sql += " and a.part_nbr = '" + EscapeSql(PartNbr) + "'";
                }
                sql += @" 
                group by a.workorder, a.part_type, c.descriptions, d.descriptions, a.part_nbr
                order by a.workorder, a.part_type, c.descriptions, d.descriptions, a.part_nbr";

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取生产物料明细(详细表)
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="OrderNbr"></param>
        /// <param name="WorkOrder"></param>
        /// <param name="PartNbr"></param>
        /// <returns></returns>
        public List<dynamic> GetMaterialInventoryDetail(string areaCode, string OrderNbr, string WorkOrder, string PartNbr)
        {
            using (var model = new mesModel())
            {
                // One row per material lot, with lotusedqty = lot_qty − lot_qty_remaining: for
                // example 500 and 120 give 380. A lot is tied to its original batch only when both
                // the batch number and the work order match.
                string sql = @"
                select area.descriptions area, lot.workorder, orig.part_nbr partnbr, pt.descriptions parttype, lot.orig_batch_nbr origbatchnbr, orig.originIssue_qty originIssueqty
                , orig.used_qty usedqty, orig.surplus_qty surplusqty, lot.lot_nbr lotnbr, lot.lot_qty lotqty, lot.lot_qty_remaining lotqtyremaining, lot.lot_qty - lot.lot_qty_remaining lotusedqty
                from mes_main.dbo.pack_material_lot lot
                left join mes_main.dbo.batches_OriginBatches orig on lot.orig_batch_nbr = orig.orig_batch_nbr and lot.workorder = orig.workorder
                left join mes_main.dbo.New_WorkOrder_info wo on lot.workorder = wo.workorder
                left join mes_main.dbo.df_areas area on wo.area_code = area.area_code
                left join mes_level4_iface.dbo.df_part_type pt on pt.part_type = orig.part_type
                where 1=1
                ";

                if (!string.IsNullOrEmpty(WorkOrder))
                {
                    sql += " and lot.workorder = '" + EscapeSql(WorkOrder) + "'";
                }
                if (!string.IsNullOrEmpty(areaCode))
                {
                    // This tests the area table reached through the work order, so a lot with no
                    // order info or no area row drops out once an area is given.
                    sql += " and area.area_code = '" + EscapeSql(areaCode) + "'";
                }
                if (!string.IsNullOrEmpty(OrderNbr))
                {
                    sql += " and wo.sale_order = '" + EscapeSql(OrderNbr) + "'";
                }
                if (!string.IsNullOrEmpty(PartNbr))
                {
                    sql += " and orig.part_nbr = '" + EscapeSql(PartNbr) + "'";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 条码重打查询
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="lineId"></param>
        /// <param name="workOrderList"></param>
        /// <param name="serialNbr"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public List<dynamic> GetSerialReprint(string areaCode, string lineId, List<string> workOrderList, string serialNbr, string beginTime, string endTime, string grade)
        {
            using (var model = new mesModel())
            {
                // One row per reprint log entry. nickname is null when op_id matches no user, and
                // workorder is null when the serial has no status row.
                string sql = @"
                select a.serial_nbr, b.workorder, a.PrintTemplate, a.create_date, c.nickname, a.pc_id, a.Reason
                from mes_main.dbo.assembly_Reprintlog a
                left join mes_main.dbo.assembly_status b
                on a.serial_nbr = b.serial_nbr
                left join mes_auth.dbo.df_user c
                on a.op_id = c.username
                where 1=1
                ";

                // Any() throws on a null list, so callers must pass an empty list when no work
                // orders are chosen.
                if (workOrderList.Any())
                {
                    string conditions = string.Join("','", workOrderList.Select(w => EscapeSql(w)));
                    sql += " and b.workorder IN ('" + conditions + "')";
                }

                if (!string.IsNullOrEmpty(serialNbr))
                {
                    // serialNbr uses the ',' list format that EscapeSqlList splits.
                    sql += " and a.serial_nbr in ('" + EscapeSqlList(serialNbr) + "')";
                }
                // Both time bounds are inclusive on the reprint's create_date.
                if (!string.IsNullOrEmpty(beginTime))
                {
                    sql += " and a.create_date >= '" + EscapeSql(beginTime) + "'";
                }
                if (!string.IsNullOrEmpty(endTime))
                {
                    sql += " and a.create_date <= '" + EscapeSql(endTime) + "'";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取过站信息
        /// </summary>
        /// <param name="serialNbr"></param>
        /// <returns></returns>
        public List<WksInfoDto> GetPassInfo(string serialNbr)
        {

            using (var model = new mesModel())
            {
                // Returns the serial's visits at workstations with one of the five listed process
                // codes, newest first; the inner join drops visits at any other station. The
                // aliases visitTime and visitwks name the columns for the typed WksInfoDto query.
                string sql = "\tselect    vi.operator, vi.wks_visit_date visitTime,b.wks_desc visitwks, b.process_code  from  mes_main.dbo.trace_workstation_visit vi \r\n" +
                    "\t\t\t\tinner join mes_main.dbo.config_workstation b \ton vi.wks_id = b.wks_id and (b.process_code = 'M10' or b.process_code = 'M15' or b.process_code = 'N30' or b.process_code = 'M45' or b.process_code = 'N60'  ) where vi.serial_nbr='" + EscapeSql(serialNbr) + @"' ORDER BY vi.wks_visit_date DESC ";

                return model.SqlQuery<WksInfoDto>(sql, null).ToList();
            }
        }


        /// <summary>
        /// 获取操作手选项信息
        /// </summary>
        /// <returns></returns>
        public List<UserInfo> GetOperatorInfo()
        {

            using (var model = new mesModel())
            {
                // Lists every user. shiftdesc is null when shift_code matches no shift type.
                string sql = "select hjopter.username, hjopter.nickname ,hjshift.descriptions shiftdesc from mes_auth.dbo.df_user hjopter \r\n" +
                    " \t\t\t\tleft join [mes_main].[dbo].[df_shift_type] hjshift on hjshift.shift_type = hjopter.shift_code  ";

                return model.SqlQuery<UserInfo>(sql, null).ToList();
            }
        }


        /// <summary>
        /// 获取不良信息
        /// </summary>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public List<BadDto> GetBad(string startTime, string endTime)
        {

            using (var model = new mesModel())
            {
                // a is a defect recorded at a QEL workstation, and b is a defect of the same
                // serial with process code HEL or N60. The date test sits on b in the where
                // clause, so only QEL defects with such a b inside the range are kept, with both
                // ends inclusive. Each a row repeats once per matching b.
                string sql = "select b.serial_nbr, type.defect_type_name name,a.defect_position position from mes_main.dbo.defects a  left join mes_main.dbo.config_workstation c on a.wks_id = c.wks_id \r\n" +
                    "                       left join mes_main.[dbo].[config_defect_type] type on type.defect_type_id = a.defect_type_id \r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t LEFT JOIN mes_main.dbo.defects b ON b.serial_nbr = a.serial_nbr and (b.process_code ='HEL' OR b.process_code ='N60') \r\n" +
                    "\t\t\t\t\t\t\t\t\t\t\t where c.process_code = 'QEL'  and  b.create_date >= '" + EscapeSql(startTime) + "' and b.create_date <= '" + EscapeSql(endTime) + "' ";


                var data = model.DynamicListFromSql(sql, null).ToList();

                List<BadDto> result = new List<BadDto>();
                // An empty result gives an empty list, not null.
                if (data.Count == 0)
                {
                    return result;
                }


                // Merges rows by defect name and serial, keeping the order of first appearance.
                foreach (var li in data)
                {
                    // Find scans the whole result list for each row, so the work grows with the
                    // number of rows times the number of merged entries.
                    BadDto badDto = result.Find(s => s.name == li.name && s.serial_nbr == li.serial_nbr);
                    if (badDto != null)
                    {
                        // Positions are appended in row order, for example P1 then P2 gives
                        // "P1,P2". A QEL defect repeated by several b rows adds its position once
                        // per repeat.
                        badDto.position += ("," + li.position);
                    }
                    else
                    {
                        result.Add(new BadDto
                        {
                            serial_nbr = li.serial_nbr,
                            name = li.name,
                            position = li.position
                        });
                    }
                }


                return result;
            }
        }

        /// <summary>
        /// 获取包装产出信息
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="lineId"></param>
        /// <param name="workOrderList"></param>
        /// <param name="serialNbr"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="grade"></param>
        /// <returns></returns>
        public List<dynamic> GetPackOutput(string areaCode, string lineId, List<string> workOrderList, string serialNbr, string beginTime, string endTime, string grade, string pallet)
        {
            using (var model = new mesModel())
            {
                // One row per serial on each pallet, with the pallet's columns repeated. A pallet
                // with no serials gives one row whose serial and IV columns are null.
                string sql = @"
select a.pallet_nbr, a.power_grade, a.current_grade, a.final_grade, a.pack_date PalletCreateTime, a.end_time PalletFinishTime,
b.workorder, b.serial_nbr, b.pack_date,
c.pallet_status_desc, 
d.wks_desc,
e.pmax, e.voc, e.isc, e.vpm, e.ipm, e.ff
from mes_main.dbo.pack_pallets a
left join mes_main.dbo.assembly_status b on a.pallet_nbr = b.pallet_nbr
left join mes_main.dbo.df_pallet_status c on a.pallet_status = c.pallet_status
left join mes_main.dbo.config_workstation d on a.wks_id = d.wks_id
left join mes_level2_iface.dbo.iv e on b.serial_nbr = e.serial_nbr
where 1=1
    ";
                // The area is the one of the workstation that built the pallet, not of the serial.
                if (!string.IsNullOrEmpty(areaCode))
                {
                    sql += " and d.area_code = '" + EscapeSql(areaCode) + "'";
                }
                // Any() throws on a null list. An empty list adds no work-order filter.
                if (workOrderList.Any())
                {
                    string conditions = string.Join("','", workOrderList.Select(w => EscapeSql(w)));
                    sql += " and b.workorder IN ('" + conditions + "')";
                }
                if (!string.IsNullOrEmpty(serialNbr))
                {
                    // serialNbr and pallet both use the ',' list format.
                    sql += " and b.serial_nbr in ('" + EscapeSqlList(serialNbr) + "')";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    sql += " and a.pallet_nbr in ('" + EscapeSqlList(pallet) + "')";
                }
                if (!string.IsNullOrEmpty(beginTime))
                {
                    // Both bounds test the pallet's end_time and are inclusive.
                    sql += " and a.end_time >= '" + EscapeSql(beginTime) + "'";
                }
                if (!string.IsNullOrEmpty(endTime))
                {
                    sql += " and a.end_time <= '" + EscapeSql(endTime) + "'";
                }
                // Here grade is compared as an exact pallet_status value.
                if (!string.IsNullOrEmpty(grade))
                {
                    sql += " and a.pallet_status = '" + EscapeSql(grade) + "'";
                }

                sql += "order by a.pallet_nbr, b.pack_date desc";

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }



        /// <summary>
        /// Returns the same pallet output as the eight-argument overload, plus module colour,
        /// surface temperature as Tmod and cell efficiency, and a filter on check number. Here
        /// grade selects a status range rather than an exact code.
        /// </summary>
        public List<dynamic> GetPackOutput(string areaCode, string lineId, List<string> workOrderList, string serialNbr, string beginTime, string endTime, string grade, string pallet, string checkNo)
        {
            using (var model = new mesModel())
            {
                // f is the CELL component lot the serial was traced to most recently (TOP 1 by
                // wks_visit_date desc). cell_eff takes the lot-level value from h when there is
                // one, and otherwise the part-level value from g. With no CELL trace, f, g and h
                // are all null.
                string sql = @"
select a.pallet_nbr, a.power_grade, a.current_grade, a.final_grade,b.Module_Color,a.pack_date PalletCreateTime, a.end_time PalletFinishTime,
b.workorder, b.serial_nbr, b.pack_date,
c.pallet_status_desc, 
d.wks_desc,
e.pmax, e.voc, e.isc, e.vpm, e.ipm, e.ff,e.surf_temp Tmod,
case when h.attr_value is null then g.attr_value else h.attr_value  end as cell_eff
from mes_main.dbo.pack_pallets a
left join mes_main.dbo.assembly_status b on a.pallet_nbr = b.pallet_nbr
left join mes_main.dbo.df_pallet_status c on a.pallet_status = c.pallet_status
left join mes_main.dbo.config_workstation d on a.wks_id = d.wks_id
left join mes_level2_iface.dbo.iv e on b.serial_nbr = e.serial_nbr
left join trace_componnet_lot f on f.aiid = (select TOP 1 t.aiid from trace_componnet_lot t where t.part_type='CELL' and t.serial_nbr = b.serial_nbr ORDER BY t.wks_visit_date DESC)
left join (select * from mes_main.dbo.config_mat_attr where attr_code='cell_eff') g on f.part_nbr = g.part_nbr--母批属性表
left join (select * from mes_main.dbo.config_mat_cell_attr where attr_code='cell_eff') h on f.lot_nbr = h.lot_nbr
where 1=1
    ";
                // The clauses below end with a space, so the order by added at the end stays
                // separated from the last condition.
                if (!string.IsNullOrEmpty(areaCode))
                {
                    sql += " and d.area_code = '" + EscapeSql(areaCode) + "' ";
                }
                if (workOrderList.Any())
                {
                    string conditions = string.Join("','", workOrderList.Select(w => EscapeSql(w)));
                    sql += " and b.workorder IN ('" + conditions + "') ";
                }
                if (!string.IsNullOrEmpty(serialNbr))
                {
                    sql += " and b.serial_nbr in ('" + EscapeSqlList(serialNbr) + "') ";
                }
                if (!string.IsNullOrEmpty(pallet))
                {
                    sql += " and a.pallet_nbr in ('" + EscapeSqlList(pallet) + "') ";
                }
                if (!string.IsNullOrEmpty(beginTime))
                {
                    sql += " and a.end_time >= '" + EscapeSql(beginTime) + "' ";
                }
                if (!string.IsNullOrEmpty(endTime))
                {
                    sql += " and a.end_time <= '" + EscapeSql(endTime) + "' ";
                }
                if (!string.IsNullOrEmpty(grade))
                {
                    // Any grade other than "0" or "1" adds no status filter at all.
                    if (grade == "0")
                    {
                        //贮存
                        sql += " and a.pallet_status = 0 ";
                    }
                    else if (grade == "1")
                    {
                        //不贮存
                        sql += " and a.pallet_status > 0 ";
                    }
                }

                // The check number is matched exactly against the pallet's check_nbr.
                if (!string.IsNullOrEmpty(checkNo))
                {
                    sql += " and a.check_nbr = '" + EscapeSql(checkNo) + "' ";
                }

                sql += " order by a.pallet_nbr, b.pack_date desc";

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// 获取EL等级类型
        /// </summary>
        /// <param name="workshop"></param>
        /// <param name="lineid"></param>
        /// <param name="station"></param>
        /// <returns></returns>
        public List<dynamic> GetELGradeOption(string workshop, string lineid, string station)
        {
            using (var model = new mesModel())
            {
                // Returns the distinct EL grades in the mapping table. With no filters, every
                // mapped grade is listed, including those whose wks_id matches no workstation.
                string sql = @" SELECT distinct a.[el_grade]
                          FROM [mes_level2_iface].[dbo].[config_elgrade_mapping] a
                          left join mes_main.dbo.config_workstation b
                          on a.wks_id = b.wks_id
                          where 1=1";
                // Each filter tests the mapping's workstation, so once any filter is set, mappings
                // without a matching workstation drop out.
                if (!string.IsNullOrEmpty(workshop))
                {
                    sql += " and b.area_code = '" + EscapeSql(workshop) + "' ";
                }
                if (!string.IsNullOrEmpty(lineid))
                {
                    sql += " and b.line_id = '" + EscapeSql(lineid) + "' ";
                }
                if (!string.IsNullOrEmpty(station))
                {
                    sql += " and b.process_code = '" + EscapeSql(station) + "' ";
                }

                return model.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
