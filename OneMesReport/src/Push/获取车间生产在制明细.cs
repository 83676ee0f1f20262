/*
 * Lists unpacked modules of recent work orders with their station times and overdue flags, then
 * exports them to Excel. The data method first fetches work orders created since the start of last
 * month. It then runs two queries over that same set: one row per serial, and per-work-order
 * counts of the overdue flags. GenXlsx writes both lists to separate sheets, and EmailContact
 * reads recipients from the report database.
 */
using Apewer;
using One.Excel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesReport.Push
{
    public class 获取车间生产在制明细 : IDisposable
    {
        /// <summary>
        /// Main serves the work-order and in-process queries; Report serves only the contact
        /// lookup; Dispose releases Main.
        /// </summary>
        private One.OneAccessor Main = One.OneDaos.MesMain();
        private One.OneAccessor Report = One.OneDaos.MesReport();

        public void Dispose()
        {
            Main.Dispose();
        }

        /// <summary>
        /// One row per serial. Property names match the detail query's column aliases, and every
        /// value is typed as a string.
        /// </summary>
        public class 车间在制明细
        {
            public string 序号 { get; set; }

            public string 工单号 { get; set; }
            public string 序列号 { get; set; }
            public string 生码时间 { get; set; }
            public string 焊接时间 { get; set; }
            public string 叠层时间 { get; set; }
            public string 层压时间 { get; set; }
            public string IV测试时间 { get; set; }
            public string 后EL测试时间 { get; set; }
            public string 包装时间 { get; set; }
            public string 生码6小时以上未过层压 { get; set; }
            public string 生码12小时以上未过层压 { get; set; }
            public string 生码24小时以上未包装 { get; set; }
            public string 生码36小时以上未包装 { get; set; }
            public string 组件外观等级 { get; set; }
            public string 组件EL等级 { get; set; }
            public string 组件状态 { get; set; }
        }

        /// <summary>
        /// Per-work-order counts of serials whose flag is 是, with one field per threshold.
        /// </summary>
        public class 车间在制汇总
        {
            public string 工单号 { get; set; }
            public string 生码6小时以上未过层压 { get; set; }
            public string 生码12小时以上未过层压 { get; set; }
            public string 生码24小时以上未包装 { get; set; }
            public string 生码36小时以上未包装 { get; set; }
        }

        public class 车间在制
        {
            public List<车间在制明细> 车间在制明细 { get; set; } 
            public List<车间在制汇总> 车间在制汇总 { get; set; }
        }

        /// <summary>
        /// Both later queries inline the same work-order list, so the detail and summary cover the
        /// same orders. When no order qualifies, both lists of the returned object stay null.
        /// </summary>
        public 车间在制 获取车间生产在制数据()
        {
            //1.获取上月1日以来的工单号
            var sql = @"select workorder from wo_mfg where create_date > (select DATEADD(month,-1,DATEADD(MONTH,DATEDIFF(month,0,getdate()),0)))";

            // The cutoff is the first day of the previous month. DATEDIFF(month,0,getdate())
            // counts months since the base date, DATEADD turns that back into the first of this
            // month, and the outer DATEADD steps back one month. Run on 15 March, only orders
            // created after 1 February 00:00 qualify.
            var list = Main.Query<workorders>(sql).ToList();
            if (list.Count()==0)
            {
                return new 车间在制();
            }
            var result = new 车间在制();
            //使用workorder
            var sqlDetail = @"SELECT 
ROW_NUMBER() OVER(ORDER BY a.serial_nbr) AS '序号', 
a.workorder AS '工单号',
a.serial_nbr AS '序列号',
MAX(a.create_date) AS '生码时间',
MAX(CASE WHEN c.process_code = 'M10' THEN b.wks_visit_date ELSE NULL END) AS '焊接时间',
MAX(CASE WHEN c.process_code = 'M15' THEN b.wks_visit_date ELSE NULL END) AS '叠层时间',
MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END) AS '层压时间',
MAX(d.wks_visit_date) AS 'IV测试时间',
MAX(e.wks_visit_date) AS '后EL测试时间',
MAX(a.pack_date) AS '包装时间',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END), GETDATE())) > 6 THEN '是'
    ELSE '否'
END AS '生码6小时以上未过层压',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END), GETDATE())) > 12 THEN '是'
    ELSE '否'
END AS '生码12小时以上未过层压',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(a.pack_date), GETDATE())) > 24 THEN '是'
    ELSE '否'
END AS '生码24小时以上未包装',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(a.pack_date), GETDATE())) > 36 THEN '是'
    ELSE '否'
END AS '生码36小时以上未包装',
MAX(a.exterior_grade) AS '组件外观等级',
MAX(a.el_grade) AS '组件EL等级',
MAX(a.serial_status) AS '组件状态'
FROM mes_main.dbo.assembly_status a
LEFT JOIN mes_main.dbo.trace_workstation_visit b ON a.serial_nbr = b.serial_nbr
LEFT JOIN mes_main.dbo.config_workstation c ON b.wks_id = c.wks_id
LEFT JOIN mes_level2_iface.dbo.iv d ON a.serial_nbr = d.serial_nbr
LEFT JOIN mes_level2_iface.dbo.el e ON e.serial_nbr = a.serial_nbr AND e.process_code = 'HEL'
WHERE (a.pallet_nbr = '' or a.pallet_nbr is null) and a.serial_status <> 'S' and a.workorder  in ('" + string.Join("','", list.Select(x => (x.workorder ?? "").Replace("'", "''"))) + @"')
GROUP BY a.workorder,a.serial_nbr";
            // Keeps serials with an empty or null pallet number whose status is not S, one row per
            // work order and serial. Station visits are pivoted with MAX(CASE…) on process codes
            // M10, M15 and N30. Each flag measures hours from creation to lamination or packing,
            // or to now when that step is missing. DATEDIFF counts hour boundaries: created 08:59,
            // no N30, and now 15:00 gives 7, so the 6-hour flag is 是 and the 12-hour flag is 否.
            // Single quotes in work orders are doubled before joining the IN list.
            result.车间在制明细 = Main.Query<车间在制明细>(sqlDetail).ToList();

            //使用workorder
            var sqlSum = @"SELECT
    aa.[工单号],
    SUM(CASE WHEN aa.[生码6小时以上未过层压] = '是' THEN 1 ELSE 0 END) AS '生码6小时以上未过层压',
    SUM(CASE WHEN aa.[生码12小时以上未过层压] = '是' THEN 1 ELSE 0 END) AS '生码12小时以上未过层压',
		SUM(CASE WHEN aa.[生码24小时以上未包装] = '是' THEN 1 ELSE 0 END) AS '生码24小时以上未包装',
		SUM(CASE WHEN aa.[生码36小时以上未包装] = '是' THEN 1 ELSE 0 END) AS '生码36小时以上未包装'
FROM
(
SELECT
ROW_NUMBER() OVER(ORDER BY a.serial_nbr) AS '序号',
a.workorder AS '工单号',
a.serial_nbr AS '序列号',
MAX(a.create_date) AS '生码时间',
MAX(CASE WHEN c.process_code = 'M10' THEN b.wks_visit_date ELSE NULL END) AS '焊接时间',
MAX(CASE WHEN c.process_code = 'M15' THEN b.wks_visit_date ELSE NULL END) AS '叠层时间',
MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END) AS '层压时间',
MAX(d.wks_visit_date) AS 'IV测试时间',
MAX(e.wks_visit_date) AS '后EL测试时间',
MAX(a.pack_date) AS '包装时间',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END), GETDATE())) > 6 THEN '是'
    ELSE '否'
END AS '生码6小时以上未过层压',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(CASE WHEN c.process_code = 'N30' THEN b.wks_visit_date ELSE NULL END), GETDATE())) > 12 THEN '是'
    ELSE '否'
END AS '生码12小时以上未过层压',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(a.pack_date), GETDATE())) > 24 THEN '是'
    ELSE '否'
END AS '生码24小时以上未包装',
CASE
    WHEN DATEDIFF(HOUR, MAX(a.create_date), COALESCE(MAX(a.pack_date), GETDATE())) > 36 THEN '是'
    ELSE '否'
END AS '生码36小时以上未包装',
MAX(a.exterior_grade) AS '组件外观等级',
MAX(a.el_grade) AS '组件EL等级',
MAX(a.serial_status) AS '组件状态'
FROM mes_main.dbo.assembly_status a
LEFT JOIN mes_main.dbo.trace_workstation_visit b ON a.serial_nbr = b.serial_nbr
LEFT JOIN mes_main.dbo.config_workstation c ON b.wks_id = c.wks_id
LEFT JOIN mes_level2_iface.dbo.iv d ON a.serial_nbr = d.serial_nbr
LEFT JOIN mes_level2_iface.dbo.el e ON e.serial_nbr = a.serial_nbr AND e.process_code = 'HEL'
WHERE (a.pallet_nbr = '' or a.pallet_nbr is null) and a.serial_status <> 'S' and a.workorder in ('" + string.Join("','", list.Select(x => (x.workorder ?? "").Replace("'", "''"))) + @"')
GROUP BY a.workorder, a.serial_nbr
) aa
GROUP BY
    aa.[工单号]; ";
            // The summary wraps the same detail query as a subquery and sums its 是 flags per work
            // order. Both sheets agree only while the two SQL texts stay identical, and since the
            // queries run separately, GETDATE() can differ slightly between them.
            result.车间在制汇总 = Main.Query<车间在制汇总>(sqlSum).ToList();

            return result;
        }

        /// <summary>
        /// The header order must match the order of the cell arrays. Both lists must be set,
        /// because the object returned when no work order qualifies leaves them null.
        /// </summary>
        public byte[] GenXlsx(车间在制 result)
        {

            Workbook wb = Workbook.Create(false);
            ISheet worksheet = wb.CreateSheet("生产在制明细");

            worksheet.AddReportHead(
              "序号", "工单号", "序列号", "生码时间","焊接时间","叠层时间","层压时间","IV测试时间","后EL测试时间","包装时间", "生码6小时以上未过层压", "生码12小时以上未过层压", "生码24小时以上未包装", "生码36小时以上未包装",
              "组件外观等级", "组件EL等级", "组件状态");
            foreach (获取车间生产在制明细.车间在制明细 item in result.车间在制明细)
            {
                worksheet.AddCells(new object[] { item.序号,item.工单号,item.序列号,item.生码时间,item.焊接时间,item.叠层时间,item.层压时间,item.IV测试时间,item.后EL测试时间,item.包装时间,item.生码6小时以上未过层压,item.生码12小时以上未过层压,item.生码24小时以上未包装,item.生码36小时以上未包装,item.组件外观等级,item.组件EL等级,item.组件状态 });
            }

            // The second sheet holds the per-work-order counts.
            ISheet worksheet2 = wb.CreateSheet("生产在制汇总");
            worksheet2.AddReportHead(
              "工单号", "生码6小时以上未过层压", "生码12小时以上未过层压", "生码24小时以上未包装", "生码36小时以上未包装");
            foreach (获取车间生产在制明细.车间在制汇总 item in result.车间在制汇总)
            {
                worksheet2.AddCells(new object[] { item.工单号, item.生码6小时以上未过层压, item.生码12小时以上未过层压, item.生码24小时以上未包装, item.生码36小时以上未包装 });
            }
            return wb.ToBytes();
        }

        /// <summary>
        /// Receives the workorder column of the first query.
        /// </summary>
        public class workorders { public string workorder { get; set; } }

        /// <summary>
        /// Returns address and nick of each email_contact row with _flag = 1, via Report.
        /// </summary>
        public List<email_contact> EmailContact()
        {
            var result = new List<email_contact>();
            var sql = @"select address,nick from email_contact where _flag = 1";
            return Report.Query<email_contact>(sql).ToList();
        }

        public class email_contact { public string address { get; set; } public string nick { get; set; } }
    }
}
