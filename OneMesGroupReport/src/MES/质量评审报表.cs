/*
 * Builds the quality review report over the qc_visit records of serials that had an RL visit
 * within the requested time window. Area, line, work order and serial fragments are appended to
 * whichever query runs. By default every visit of those serials is returned. In "last" mode only
 * the newest visit per serial is kept, together with its most recent defects. Each row can also be
 * filtered in memory by SerialGrade, then mapped into Row with a shift label from a fixed
 * 08:30–20:30 split.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using One;
using One.Excel;

namespace One.MesGroup.Report.MES
{
    [Template("质量评审报表", "/mes/report/DefectDetail")]
    public partial class 质量评审报表 : TemplateBase
    {
        public override bool Available()
        {
            return true;
        }

        public override string Execute()
        {
            return Standard();
        }

        string Standard() => this.Standard<Condition, Row>(x => x.Profile, (db, x, f) => Standard(db, x, f.Alias));

        List<Row> Standard(IDbClient mesMain, Condition condition, string factoryAlias)
        {
            #region sql 条件
            // Each fragment starts with " AND " because both queries already have a WHERE clause.
            string where = string.Empty;

            // The raw text is checked for emptiness, then escaped and split: if SplitValues yields
            // L1 and L2, the clause becomes e.area_code IN ('L1','L2').
            if (condition.AreaCodes.NotEmpty()) //厂区代码
                where += $" AND e.area_code IN ('{string.Join("','", Escape(condition.AreaCodes).SplitValues())}')";

            if (condition.LineIds.NotEmpty())//生产线ID
                where += $" AND e.line_id IN ('{string.Join("','", Escape(condition.LineIds).SplitValues())}')";

            if (condition.WorkOrders.NotEmpty()) //生产单号
                where += $" AND f.workorder IN ('{string.Join("','", Escape(condition.WorkOrders).SplitValues())}')";

            if (condition.Serials.NotEmpty())  //序列号
                where += $" AND d.serial_nbr IN ('{string.Join("','", Escape(condition.Serials).SplitValues())}')";

            #endregion

            List<Row> result_rows = new List<Row>();
            // The time window only selects which serials appear: every qc_visit of such a serial
            // is returned, whatever its visit type. CASE expressions turn the process and
            // visit-type codes into labels, and unmatched codes become '其他'. Style 120 renders
            // dates as yyyy-mm-dd hh:mi:ss text. Several defects or several cell lots on one visit
            // multiply its rows.
            string defectSql = $@"SELECT
	case
		e.process_code
		when 'QC' then '品管'
		when 'N60' then '全检'
		when 'HEL' then '后EL'
		else '其他'
	end as process_code,
	f.workorder,
	g.descriptions,
	h.family_code,
	d.serial_nbr,
	i.supplier_code,
	j.attr_value,
	c.exterior_grade,
	c.el_grade,
	c.final_grade,
	m.defect_type_desc AS defect_name,
	l.defect_position,
	l.remark,
	d.operator,
	k.pmax,
	CONVERT(varchar(100), k.wks_visit_date, 120) as wks_visit_date,
	case
		d.visit_type
		when 'H' then '扣留'
		when 'RL' then '释放'
		else '其他'
	end as visit_type,
	CONVERT(varchar(100), d.create_date, 120) as create_date,
	CONVERT(varchar(100), l.create_date, 120) as defect_time
FROM
	qc_visit d
	LEFT JOIN config_workstation e ON d.wks_id = e.wks_id
	LEFT JOIN wo_mfg f ON d.schedule_nbr = f.workorder
	LEFT JOIN df_wo_type g ON g.workorder_type = f.workorder_type
	LEFT JOIN config_products h ON h.product_code = f.product_code
	left join trace_componnet_lot i on i.serial_nbr = d.serial_nbr
	and i.part_type = 'CELL'
	left join config_mat_cell_attr j on j.lot_nbr = i.lot_nbr
	and j.attr_code = 'cell_eff'
	left join mes_level2_iface.dbo.iv k on k.serial_nbr = d.serial_nbr
	LEFT JOIN defects l ON l.UniqueId = d.UniqueId
	LEFT JOIN config_defect_type m ON m.defect_type_id = l.defect_type_id
	LEFT JOIN config_finalgrade c ON c.customer = f.customer
	AND d.exterior_grade = c.exterior_grade
	AND d.el_grade = c.el_grade
WHERE
	d.serial_nbr IN (
		SELECT
			DISTINCT a.serial_nbr
		FROM
			qc_visit a
		WHERE
			a.create_date >= '{Escape(condition.BeginTime)}'
			AND a.create_date < '{Escape(condition.EndTime)}'
			AND a.visit_type = 'RL'
	)
	{where}
";
            // The comparison is exact and case-sensitive; any other DataType runs the default
            // query.
            if (condition.DataType == "last")
            {
                // ROW_NUMBER by aiid DESC keeps one visit per serial (qc_rn = 1) before the area,
                // line, work order and serial filters are checked. A serial whose newest visit
                // fails those filters therefore vanishes. DENSE_RANK over the raw defect time then
                // keeps every row tied at the newest time: defects at 10:00, 10:00 and 09:00 leave
                // both 10:00 rows. A visit with no defects still ranks 1.
                defectSql = $@"SELECT *
FROM (
    SELECT
        process_code,
        workorder,
        descriptions,
        family_code,
        serial_nbr,
        supplier_code,
        attr_value,
        exterior_grade,
        el_grade,
        final_grade,
        defect_name,
        defect_position,
        remark,
        operator,
        pmax,
        wks_visit_date,
        visit_type,
        create_date,
        defect_time,
        DENSE_RANK() OVER (PARTITION BY serial_nbr ORDER BY defect_time_raw DESC) AS rn
    FROM (
        SELECT
            CASE e.process_code
                WHEN 'QC' THEN '品管'
                WHEN 'N60' THEN '全检'
                WHEN 'HEL' THEN '后EL'
                ELSE '其他'
            END AS process_code,
            f.workorder,
            g.descriptions,
            h.family_code,
            d.serial_nbr,
            i.supplier_code,
            j.attr_value,
            c.exterior_grade,
            c.el_grade,
            c.final_grade,
            m.defect_type_desc AS defect_name,
            l.defect_position,
            l.remark,
            d.operator,
            k.pmax,
            CONVERT(varchar(100), k.wks_visit_date, 120) AS wks_visit_date,
            CASE d.visit_type
                WHEN 'H' THEN '扣留'
                WHEN 'RL' THEN '释放'
                ELSE '其他'
            END AS visit_type,
            CONVERT(varchar(100), d.create_date, 120) AS create_date,
            CONVERT(varchar(100), l.create_date, 120) AS defect_time,
            l.create_date AS defect_time_raw
        FROM (
            SELECT *, ROW_NUMBER() OVER (PARTITION BY serial_nbr ORDER BY aiid DESC) AS qc_rn
            FROM qc_visit
            WHERE serial_nbr IN (
                SELECT DISTINCT a.serial_nbr
                FROM qc_visit a
                WHERE 
                    a.create_date >= '{Escape(condition.BeginTime)}'
                    AND a.create_date < '{Escape(condition.EndTime)}'
                    AND a.visit_type = 'RL'
            )
        ) d
        LEFT JOIN config_workstation e ON d.wks_id = e.wks_id
        LEFT JOIN wo_mfg f ON d.schedule_nbr = f.workorder
        LEFT JOIN df_wo_type g ON g.workorder_type = f.workorder_type
        LEFT JOIN config_products h ON h.product_code = f.product_code
        LEFT JOIN trace_componnet_lot i ON i.serial_nbr = d.serial_nbr AND i.part_type = 'CELL'
        LEFT JOIN config_mat_cell_attr j ON j.lot_nbr = i.lot_nbr AND j.attr_code = 'cell_eff'
        LEFT JOIN mes_level2_iface.dbo.iv k ON k.serial_nbr = d.serial_nbr
        LEFT JOIN defects l ON l.UniqueId = d.UniqueId
        LEFT JOIN config_defect_type m ON m.defect_type_id = l.defect_type_id
        LEFT JOIN config_finalgrade c ON c.customer = f.customer 
            AND d.exterior_grade = c.exterior_grade 
            AND d.el_grade = c.el_grade
        WHERE d.qc_rn = 1 {where}
    ) AS qc_with_defects
) AS defect_latest
WHERE rn = 1";
            }

            using (var qc = mesMain.Query(defectSql))
            {
                if (!qc.Success) throw new SqlException(qc);
                for (int i = 0; i < qc.Rows; i++)
                {
                    // A row whose final_grade differs from SerialGrade is skipped before mapping,
                    // and that includes rows with no grade text.
                    if (condition.SerialGrade.NotEmpty() && condition.SerialGrade != qc.Text(i, "final_grade"))
                        continue;
                    result_rows.Add(new Row()
                    {
                        FactoryAlias = factoryAlias,   //工厂
                        ShiftType = qc.Text(i, "create_date").IsEmpty() ? "" : GetClassShift(qc.Text(i, "create_date")),  //班次
                        ProcessCode = qc.Text(i, "process_code"),  //疵点工段
                        WorkOrders = qc.Text(i, "workorder"),//生产单号
                        Descriptions = qc.Text(i, "descriptions"),//工单类型
                        FamilyCode = qc.Text(i, "family_code"),//产品型号
                        Serials = qc.Text(i, "serial_nbr"),//序列号
                        SupplierCode = qc.Text(i, "supplier_code"),//电池片厂商
                        AttrValue = qc.Text(i, "attr_value"),//电池片功率
                        ExteriorGrade = qc.Text(i, "exterior_grade"),
                        ElGrade = qc.Text(i, "el_grade"),
                        FinalGrade = qc.Text(i, "final_grade"),
                        DefectName = qc.Text(i, "defect_name"),//缺陷名称（疵点类型描述）
                        DefectPosition = qc.Text(i, "defect_position"),//疵点位置
                        Operator = qc.Text(i, "operator"),//操作人（操作人）
                        Pmax = qc.Text(i, "pmax"),//Pmax
                        TestTime = qc.Text(i, "wks_visit_date"),//测试时间（组件测试时间）
                        QcType = qc.Text(i, "visit_type"),  //扣留/释放
                        HRTime = qc.Text(i, "create_date"),  //扣片时间
                        DefectTime = qc.Text(i, "defect_time"),  //记录时间
                        DefectRemark = qc.Text(i, "remark"),  //疵点备注
                    });
                }
            }

            return result_rows;
        }

        /// <summary>
        /// Times from 08:30 up to but not including 20:30 are "白班", and every other time is "晚班",
        /// e.g. 20:30 or 02:00.
        /// </summary>
        private string GetClassShift(string date)
        {
            string morningShiftTime = "08:30";
            string nightShiftTime = "20:30";
            var start = DateTime.Parse(morningShiftTime).TimeOfDay; //上班时间
            var end = DateTime.Parse(nightShiftTime).TimeOfDay;  //下班时间
            DateTime dt = Convert.ToDateTime(date);
            var t = dt.TimeOfDay; //记录时间
            if (t >= start && t < end)
                return "白班";
            else
                return "晚班";
        }

        /// <summary>
        /// Null stays null, and each single quote is doubled so the value stays inside its quoted
        /// SQL literal.
        /// </summary>
        static string Escape(string text)
        {
            return text == null ? null : text.Replace("'", "''");
        }

        sealed class Condition
        {
            public string Profile { get; set; }
            public string BeginTime { get; set; }
            public string EndTime { get; set; }
            public string AreaCodes { get; set; }
            public string ShiftType { get; set; }
            public string LineIds { get; set; }
            public string WorkOrders { get; set; }
            public string Serials { get; set; }
            public string DefectGroup { get; set; }
            public string DefectType { get; set; }
            public string DataType { get; set; }
            public string SerialGrade { get; set; }
        }

        /// <summary>
        /// The exterior, EL and final grades come from config_finalgrade, matched on customer and
        /// the visit's own grades. HRTime is the visit's create date, and DefectTime is the
        /// defect's create date.
        /// </summary>
        class Row
        {
            public string FactoryAlias { get; set; }      //工厂
            public string ShiftType { get; set; }      //班次（根据时间判断）
            public string ProcessCode { get; set; }      //疵点工序 扣留工序
            public string WorkOrders { get; set; }      //生产单号
            public string Descriptions { get; set; }      //工单类型
            public string FamilyCode { get; set; }      //产品型号
            public string Serials { get; set; }      //序列号
            public string SupplierCode { get; set; }      //电池片厂商
            public string AttrValue { get; set; }      //电池片功率
            public string ExteriorGrade { get; set; }
            public string ElGrade { get; set; }
            public string FinalGrade { get; set; }
            public string DefectName { get; set; }      //缺陷名称（疵点类型描述）
            public string DefectPosition { get; set; }      //疵点位置
            public string Operator { get; set; }      //操作人（操作人）
            public string Pmax { get; set; }      //Pmax
            public string TestTime { get; set; }      //测试时间
            public string QcType { get; set; }  //扣留/释放
            public string HRTime { get; set; }  //扣片时间
            public string DefectTime { get; set; } //记录时间
            public string DefectRemark { get; set; } //疵点\备注
        }
    }
}
