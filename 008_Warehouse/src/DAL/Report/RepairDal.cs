using System;
using System.Collections.Generic;
using System.Linq;

using SelvaNor;
using SelvaNor.DAL;


namespace Warehouse.DAL.Report
{
    public class RepairDal
    {
        public List<dynamic> Repair(string bt, string et, string sale_order, string workorder )
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                string sql = rd.RepairSql(bt, et, sale_order, workorder);
                return db.DynamicListFromSql(sql, null).ToList();

            }
        }
        public List<dynamic> RepairNew(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation,string serialNum)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                string sql = rd.RepairNewSql(bt, et, sale_order, workorder,defect,workshop,workstation,serialNum, null);
                List<dynamic> data = db.DynamicListFromSql(sql, null);
                foreach(var item in data)
                {
                    if (string.IsNullOrEmpty(item.defect_position))
                    {
                        item.defect_cell_qty = 0;
                    }
                    else
                    {
                        var codeItems = item.defect_position.Split(',');
                        item.defect_cell_qty=codeItems.Length;
                    }
                }
                return data.ToList();

            }
        }
        public List<dynamic> RepairNewTN(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation, string serialNum, List<string> selectDefects)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                string sql = rd.RepairNewSqlTN(bt, et, sale_order, workorder, defect, workshop, workstation, serialNum,selectDefects);
                List<dynamic> data = db.DynamicListFromSql(sql, null);
                foreach (var item in data)
                {
                    if (string.IsNullOrEmpty(item.defect_position))
                    {
                        item.defect_cell_qty = 0;
                    }
                    else
                    {
                        var codeItems = item.defect_position.Split(',');
                        item.defect_cell_qty = codeItems.Length;
                    }
                }
                return data.ToList();

            }
        }
        public List<dynamic> RepairZXNew(string bt, string et, string sale_order, List<string> workorder, string defect, string workshop, string workstation)
        {
            using (var db = new mesModel())
            {
                SelvaNor.DAL.ReportDal rd = new SelvaNor.DAL.ReportDal();
                string sql = rd.RepairNewZXSql(bt, et, sale_order, workorder, defect, workshop, workstation);
                return db.DynamicListFromSql(sql, null).ToList();

            }
        }
    }
}
