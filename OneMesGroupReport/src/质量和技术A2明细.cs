/*
 * Exports A2 quality-investigation details for a list of serial numbers. It reads the base profile
 * and serials from the task condition and runs one SQL query on that base's Poly database. The
 * query joins each serial's defects to the latest matching RL qc record and to serial,
 * workstation, product and order data. The rows are saved as a JSON file. It returns message text
 * when there is nothing to report, and null otherwise.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Report
{
    // A2 问题调查 明细表
    [Template("质量和技术A2明细", null)]
    public class 质量和技术A2明细 : TemplateBase
    {
        public override string Execute()
        {
            var condition = Json.DeserializeObject<A2DetailCondition2>(base.Task.Condition);
            // Doubles any single quote and wraps each serial in quotes for the IN list; e.g.
            // ["A1","B'2"] becomes 'A1','B''2'.
            string serials = string.Join("','", condition.serialList.ConvertAll(x => x?.Replace("'", "''")));
            serials = "'" + serials + "'";
            if (condition.serialList.Count < 1) return "没有内容。";
            // Only the first base from the comma-separated profile is used.
            var factory = SelectFactories(condition.profile?.Split(',')).First();
            if (factory == null) return "未选择生产基地";

            // For each defect (aiid), the inner query takes the latest RL qc_stamp that matches
            // its serial and def_unique_id; the outer join uses that stamp to pick one qc row.
            // serial_final uses qc_ex_grade at N40/N50/N60 and qc_el_grade elsewhere, falling back
            // to the serial's own grade. defdate and deftime are cut from def_lucid.
            string sql = @"select
substring(d.def_lucid, 1, 10) as defdate,
substring(d.def_lucid, 12, 8) as deftime,
s.serial_nbr,
d.def_area_desc + '/' + d.def_line_desc areadesc,
s.cell_supdesc,-- 电池供应商
s.cell_type, --电池类型
s.cell_size,--电池尺寸
p.prd_spec,-- 组件规格型号
case when ISNULL( w.process_desc,'')='' then w.process_code else w.process_desc end as process_desc,-- 不良站点
d.def_group_desc,
d.def_type_desc,
d.def_position,
o.ord_customer,-- 客户名称
d.def_remark,
ISNULL(CASE when w.process_code ='N40' OR w.process_code ='N50'OR w.process_code ='N60' THEN qc.qc_ex_grade ELSE qc.qc_el_grade END, s.serial_final)  serial_final,
CASE when w.process_code ='CYHEL' OR w.process_code ='HEL' THEN d.def_nickname ELSE qc.qc_nickname END name,
m10_lucid, m10_wks_desc, m15_lucid, m15_wks_desc, n30_lucid, n30_wks_desc, m45_lucid, m45_wks_desc, n50_lucid, n50_wks_desc
from(
  select def.aiid, def.serial_nbr, def.def_unique_id, max(qc.qc_stamp) as qc_stamp
  from(
       select s.serial_nbr,aiid, def_unique_id
			 from serial s
			 left join  defect d on s.serial_nbr=d.serial_nbr
			 left join workstation w on w.wks_id = d.def_wks_id  
			 where s.serial_nbr in (" + serials + @")
  ) def
  left join qc on qc.serial_nbr = def.serial_nbr and qc.qc_unique_id = def.def_unique_id and qc.qc_visit_type = 'RL'
  group by def.aiid, def.serial_nbr, def.def_unique_id
) a
left join serial s on s.serial_nbr = a.serial_nbr
left join defect d on a.aiid = d.aiid
left join workstation w on w.wks_id = d.def_wks_id
left join product p on p.prd_code = s.prd_code
left JOIN ord o on o.ord_code = s.ord_code
left join qc on a.serial_nbr = qc.serial_nbr and a.def_unique_id = qc.qc_unique_id and a.qc_stamp = qc.qc_stamp and qc.qc_visit_type = 'RL'
";
           
            // With no PolyDB configured, nothing is queried, no file is written and null is
            // returned.
            if (factory.PolyDB.NotEmpty())
            {
                using (var cloudClient = base.Poly.GetSource(factory.PolyDB).Connect())
                using (var cloudQuery = cloudClient.Query(sql))
                {
                    // Each result row becomes one A2DetailResponse; an empty result is reported as
                    // "无数据" instead of writing a file.
                    var list = new List<A2DetailResponse>(cloudQuery.Fill<A2DetailResponse>());
                    if (list.Count == 0)
                        return "无数据";
                    this.SaveFile("质量和技术A2明细.json", Json.From(list).ToString().Bytes());
                }
            }
            
            return null;
        }
    }

    /// <summary>
    /// profile may list several bases separated by commas; serialList supplies the serial numbers
    /// to look up.
    /// </summary>
    [Serializable]
    public class A2DetailCondition2
    {
        public string profile { get; set; }
        public List<string> serialList { get; set; }
    }

    /// <summary>
    /// Property names match the column aliases of the A2 query, and the list of these objects is
    /// what gets serialized to the JSON file.
    /// </summary>
    [Serializable]
    public class A2DetailResponse
    {
        public string defdate { get; set; }
        public string deftime { get; set; }
        public string serial_nbr { get; set; }
        //电池供应商
        public string cell_supdesc { get; set; }
        //电池类型
        public string cell_type { get; set; }
        //电池尺寸
        public string cell_size { get; set; }
        public string areadesc { get; set; }
        //组件规格型号
        public string prd_spec { get; set; }
        //不良站点
        public string process_desc { get; set; }
        public string def_group_desc { get; set; }
        public string def_type_desc { get; set; }
        public string def_position { get; set; }
        //客户名称
        public string ord_customer { get; set; }
        public string def_remark { get; set; }
        public string serial_final { get; set; }
        public string name { get; set; }
        public string m10_lucid { get; set; }
        public string m10_wks_desc { get; set; }
        public string m15_lucid { get; set; }
        public string m15_wks_desc { get; set; }
        public string n30_lucid { get; set; }
        public string n30_wks_desc { get; set; }
        public string m45_lucid { get; set; }
        public string m45_wks_desc { get; set; }
        public string n50_lucid { get; set; }
        public string n50_wks_desc { get; set; }
    }
}
