/*
 * Copies workshop areas from the MES database's df_areas table into the area table reached through
 * PolyDB, adding only area codes that are not already there. The constructor runs Fetch and then
 * Save inside Connect. Fetch fills the areas field and Save reads it, so Save depends on Fetch
 * having run first.
 */
using Apewer;
using Apewer.Source;
using One.MesFactory;
using System.Collections.Generic;
using System.Linq;

namespace One.MesSync
{
    [Cron(300)]
    public class 车间 : Base
    {

        /// <summary>
        /// Set by Fetch and read by Save; it stays unset when the query finds no rows.
        /// </summary>
        private Area[] areas;

        public 车间()
        {
            Connect(() =>
            {
                this.Fetch();
                this.Save();
            });
        }

        private void Fetch()
        {

            var select = "select * from df_areas";

            var list = new List<Area>();

            using (var rows = MesDB.Query(select))
            {
                // A failed query throws out of Fetch, so Save is never reached.
                if (!rows.Success) throw new SqlException(rows);

                int count = rows.Rows;
                if (count < 1)
                {
                    Apewer.Logger.Write(this, "没有查询到车间。");
                    return;
                }

                list.Capacity = count;

                for (int i = 0; i < count; i++)
                {
                    var x = new Area();
                    x.area_code = rows.Text(i, "area_code").ToTrim(false);
                    x.area_desc = rows.Text(i, "descriptions").ToTrim(false);
                    x.active_flag = rows.Int64(i, "active_flag");
                    // The key is the MD5 of the trimmed area code, so the same code always gives
                    // the same key.
                    x.Key = x.area_code.MD5(false);
                    x.Flag = 1;
                    x.Profile = Profile;
                    list.Add(x);
                }
            }

            areas = list.ToArray();
        }

        private void Save()
        {
            if (areas.IsEmpty()) return;

            List<string> keys = PolyDB.Column("select area_code from area").ToList();

            int length = areas.Length;
            for (int i = 0; i < length; i++)
            {
                var area = areas[i];
                // A code already present is skipped and never updated; only missing areas are
                // inserted.
                if (keys.Contains(area.area_code)) continue;
                var sql = PolyDB.Insert(area);
                // Insert returns non-empty text on failure, which becomes an exception and stops
                // the remaining inserts.
                if (sql.NotEmpty()) throw new SqlException(sql);
            }
        }
 
    }
}
