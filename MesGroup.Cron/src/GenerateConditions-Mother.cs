/*
 * Once per cron run, this code gathers batch rows from every distinct poly database and keeps only
 * those whose Profile equals the factory being visited. Each row is sorted by Code and reduced to
 * four fields in the nested Batch type. The combined list is turned into text through
 * From().Camel() and stored in Config.MesBatchConditions, replacing the previous value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using One;
using One.MesGroup.Poly;
using One.MesGroup.Report;
using MesFactory = One.MesFactory;

namespace One.MesGroup.Cron
{
    [Cron(60)]
    public class 生成查询条件_母批 : 生成查询条件
    {
        public 生成查询条件_母批()
        {
            {
                var all = new List<Batch>(50000);
                using (var poly = Poly())
                {
                    PerPoly(poly, (factory, polyDB) =>
                   {
                       var dbBatches = polyDB.List<MesFactory.Batch>(1);
                       // PerPoly visits a shared database only once, under the first factory that
                       // points at it, so rows of other factories sharing that database are
                       // dropped here.
                       dbBatches = dbBatches.FindAll(x => x.Profile == factory.Profile);
                       dbBatches.Ascend(x => x.Code);
                       all.AddRange(dbBatches.Select(x => new Batch() { Profile = x.Profile, Workorder = x.Workorder, Code = x.Code, MatType = x.MatType }).ToArray());
                   });
                }
                Config.MesBatchConditions = all.ToArray().From().Camel().ToString();
            }
        }
        /// <summary>
        /// Only the shape that is written into the configuration text; it holds no logic.
        /// </summary>
        [Serializable]
        public sealed class Batch
        {
            public string Profile { get; set; }
            public string Workorder { get; set; }
            public string Code { get; set; }
            public string MatType { get; set; }
        }
    }
}
