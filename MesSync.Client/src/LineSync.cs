/*
 * Reads every production line, joined to its area, from the MES database and writes each one into
 * the aggregate line table, updating rows whose key is already stored and inserting the rest. The
 * callback given to Connect runs Fetch and then Save. Fetch leaves its result in the lines field
 * and Save reads that field, so Save only sees new data once Fetch has assigned it.
 */
using System;
using System.Linq;
using Apewer;
using One;
using One.MesFactory;
using System.Collections.Generic;


namespace One.MesSync {
    [Cron(60)]
    public class 产线 : MesSync.Base {

        public 产线() {

            Connect(() => {

                Fetch();
                Save();

            });

        }

        private void Fetch() {

            const string sql = @"
select l.line_id, l.descriptions as line_desc, a.area_code, a.descriptions as area_desc, l.active_flag
from df_lines l
left join df_areas a on l.area_code = a.area_code
";
            var list = new List<Line>();
            using (var rs = MesDB.Query(sql)) {

                if (!rs.Success) throw new SqlException(rs);

                int i = rs.Rows;
                // With no rows the method returns before lines is assigned, so Save then works on
                // whatever the field already holds.
                if (i < 1) { Logger.Write(this, "没有查询到产线。"); return; }
                list.Capacity = i;

                for (int index = 0; index < i; index++) {

                    var line = new Line();
                    line.area_code = rs.Text(index, "area_code").ToTrim();
                    line.area_desc = rs.Text(index, "area_desc").ToTrim();
                    line.line_id = rs.Text(index, "line_id").ToTrim();
                    line.line_desc = rs.Text(index, "line_desc").ToTrim();
                    line.active_flag = rs.Int64(index, "active_flag");

                    // The key comes from the profile and line_id, so profiles with the same line_id
                    // keep a row each.
                    line.Key = One.OneExtensions.MD5(this.Profile + "|" + line.line_id);
                    line.Flag = 1;
                    line.Profile = this.Profile;
                    list.Add(line);

                }

            }

            lines = list.ToArray();

        }

        private Line[] lines;

        /// <summary>
        /// 更新聚合库的数据
        /// </summary>
        private void Save() {

            // An empty or unassigned array makes Save do nothing.
            if (lines.IsEmpty()) return;

            // Existing rows are matched on _key, which holds the profile and line_id.
            var keyArray = PolyDB.Column($"select _key from line", true);
            var keys = keyArray.ToList();

            // Each line is written on its own. The first failed update or insert throws an
            // SqlException, and the rows before it stay written.
            for (int i = lines.Length, index = 0; index < i; index++) {

                var line = lines[index];

                if (keys.Contains(line.Key)) {

                    var e = PolyDB.Update(line);
                    if (e.NotEmpty()) throw new SqlException(e);

                } else {

                    var e = PolyDB.Insert(line);
                    if (e.NotEmpty()) throw new SqlException(e);

                }

            }

        }

    }
}
