/*
 * Runs daily over the MesLevel2 laminate_hist table and deletes rows older than 30 days, in
 * id-bounded chunks of up to 10000 for each positive area number. A failure in one area is logged,
 * and the loop moves on to the next area.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport.Cron.Level2 {
    [Cron(86400)]
    public class 层压记录_清理历史数据 {
        private const int days = 30;

        public 层压记录_清理历史数据() {
            using(var mes = OneSources.MesLevel2(false)) {
                if(mes == null) {
                    return;
                }

                // Area numbers of 0 or below are skipped.
                var areanos = mes.Column("select distinct areano from laminate_hist", true).Select(x => x.Int32()).Where(x=>x > 0).ToArray();

                foreach(var areano in areanos) {
                    try {
                        var dt = DateTime.Now.AddDays(-days);
                        while(true) {
                            // The bound is the largest id among the first 10000 old rows of the
                            // area by id; e.g. if those ids run 1 to 10000, max is 10000.
                            var sql0 = $"select max(x.id) from (select top 10000 id from laminate_hist where areano = {areano} and phasetime < '{dt.Sql()}' order by id) x";
                            var max = mes.Cell<long>(sql0, x => x.Int64());
                            if(max < 1) {
                                break;
                            }

                            // Deletes by id alone, so every row of the area with an id up to max
                            // goes, whatever its phasetime.
                            var sql1 = $"delete laminate_hist where areano = {areano} and id <= {max}";
                            var result1 = mes.Execute(sql1);
                            if(!result1.Success) {
                                Logger.Write(this, $"车间【{areano}】删除记录失败，ID <= {max}。", result1.Message);
                                break;
                            }

                            // The loop ends when nothing old remains, a delete fails, or a delete
                            // removes no rows.
                            if(result1.Rows < 1) {
                                break;
                            }
                            Logger.Write(this, $"车间【{areano}】已清理 {result1.Rows} 行旧数据，ID <= {max}。");
                        }
                    }
                    catch(Exception ex) {
                        Logger.Write(this, $"车间【{areano}】清理失败。", ex.Message);
                    }
                }
            }
        }
    }
}
