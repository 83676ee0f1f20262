/*
 * Mirrors the group system's final-grade options into the MES config_finalgrade table. The
 * constructor loads both sides and indexes them by the group Key and the matching mesgroup_key. It
 * then sorts the keys into three lists: keys found only in the group are inserted, keys found only
 * in MES are deleted, and keys on both sides whose field hashes differ are updated. The lists are
 * applied in that order, and a set Program.Breaking stops the run between rows; because the lists
 * are rebuilt from both tables on every run, unfinished rows come up again next time.
 */
namespace One.MesSync
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Apewer;
    using Apewer.Source;
    using One.MesGroup.Option;
    using One.MesMain;


    [Cron(60)]
    public class 最终等级 : Base
    {

        public 最终等级()
        {
            // When Program.Breaking is already set, no data is read or written.
            if (Program.Breaking) return;
            Connect(() =>
            {
                // 查询集团系统记录。
                var groupArray = Api.Option.ListOptionFinalGrade();
                // 查询 MES 系统记录。
                var mesArray = LoadMesRecord();
                var groupDict = OneExtensions.ToDictionary(groupArray, x => x.Key);
                var mesDict = OneExtensions.ToDictionary(mesArray, x => x.mesgroup_key);
                // 查询需要新增的记录。
                var newList = new List<config_finalgrade>(groupDict.Count);
                // A group option whose Key has no MES row becomes a new config_finalgrade, with
                // its fields copied across and mesgroup_key set to that Key.
                foreach (var key in groupDict.Keys) if (!mesDict.ContainsKey(key))
                    {
                        var group = groupDict[key];
                        newList.Add(new config_finalgrade { customer = group.CustomerCode, exterior_grade = group.ExteriorGrade, el_grade = group.ELGrade, final_grade = group.FinalGrade, final_gradecode = group.FinalGradeCode, mesgroup_key = group.Key });
                    }
                // 计算 HashCode，查询需要修改的记录。
                var groupHashes = groupArray.Select(x => Hash(x));
                var deleteList = new List<string>(mesDict.Count);
                var updateList = new List<string>(mesDict.Count);
                foreach (var pair in mesDict)
                {
                    // 如果是集团系统没有的记录，计入删除列表。
                    if (!groupDict.ContainsKey(pair.Key)) { deleteList.Add(pair.Key); continue; }
                    var mesHash = Hash(pair.Value);
                    // The key is hashed together with the five fields, so a change to any of them
                    // gives a different hash and puts the key on the update list.
                    if (!groupHashes.Contains(mesHash)) updateList.Add(pair.Key);
                }

                //
                // 执行 INSERT 操作，新增集团系统最终等级配置。
                //
                foreach (var row in newList)
                {
                    if (Program.Breaking) return;
                    try
                    {
                        // Insert returns empty text on success and otherwise the error text, which
                        // is logged. Exceptions are caught per row, so one bad row does not stop
                        // the other inserts.
                        var t = MesDB.Insert(row);
                        if (t.IsEmpty()) Logger.Write(this, $"新增客户【{row.customer}】的最终等级【{row.final_grade}】成功。");
                        else Logger.Write(this, $"新增客户【{row.customer}】的最终等级【{row.final_grade}】失败。", t);
                    }
                    catch (Exception ex) { Logger.Write(this, $"新增客户【{row.customer}】的最终等级【{row.final_grade}】失败。", ex.Message); }
                }

                //
                // 执行 DELETE 操作，删除 MES 系统最终等级配置。
                //
                foreach (var id in deleteList)
                {
                    if (Program.Breaking) return;
                    var m = mesDict[id];
                    // Rows are deleted by mesgroup_key, and Escape doubles any quotes in the key
                    // first.
                    var sql = $"delete config_finalgrade where mesgroup_key = '{Escape(id)}'";
                    var e = MesDB.Execute(sql);
                    if (e.Success) Logger.Write(this, $"删除【{id}】成功。");
                    else Logger.Write(this, $"删除【{id}】失败。", e.Message);
                }

                //
                // 执行 UPDATE 操作，更新 MES 系统最终等级配置。
                //
                foreach (var id in updateList)
                {
                    if (Program.Breaking) return;
                    var g = groupDict[id];
                    var sql = $@"
update config_finalgrade
set customer = '{Escape(g.CustomerCode)}',
    exterior_grade = '{Escape(g.ExteriorGrade)}',
    el_grade = '{Escape(g.ELGrade)}',
    final_grade = '{Escape(g.FinalGrade)}',
    final_gradecode = '{Escape(g.FinalGradeCode)}'
where mesgroup_key = '{Escape(id)}'
";
                    var e = MesDB.Execute(sql);
                    if (e.Success) Logger.Write(this, $"更新【{id}】成功。");
                    else Logger.Write(this, $"更新【{id}】失败。", e.Message);
                }

            });
        }

        /// <summary>
        /// Reads every MES final-grade row and drops those with an empty mesgroup_key, so such rows
        /// are never matched, updated or deleted. A failed query throws SqlException.
        /// </summary>
        config_finalgrade[] LoadMesRecord()
        {
            var sql = "select * from config_finalgrade";
            using (var q = MesDB.Query(sql))
            {
                if (!q.Success) throw new SqlException(q);
                return q.Fill<config_finalgrade>().Where(x => x.mesgroup_key.NotEmpty()).ToArray();
            }
        }

        int Hash(config_finalgrade m) => Hash(m.mesgroup_key, m.customer, m.exterior_grade, m.el_grade, m.final_grade, m.final_gradecode);

        int Hash(OptionFinalGrade m) => Hash(m.Key, m.CustomerCode, m.ExteriorGrade, m.ELGrade, m.FinalGrade, m.FinalGradeCode);

        /// <summary>
        /// Turns null into empty text, joins the fields with '|' and hashes the result; for
        /// example, key K, customer C and four nulls give "K|C||||".
        /// </summary>
        int Hash(params string[] strings) => strings.Select(x => x ?? "").ToArray().Join("|").GetHashCode();

        /// <summary>
        /// Doubles single quotes so the value can sit inside a SQL string literal; null stays null
        /// and interpolates as empty text.
        /// </summary>
        static string Escape(string value) => value?.Replace("'", "''");

    }
}
