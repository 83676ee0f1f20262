/*
 * Imports security codes by sorting them into inserts and updates, and exposes account and
 * business services built on the same source. The import looks up stored rows whose serial numbers
 * appear in the batch under the first item's profile. It copies stored keys onto matching items,
 * then writes the inserts and updates inside one transaction callback.
 */
using Apewer.Source;
using One.MesFactory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesGroup.Poly
{
    public partial class OpenService : ServiceBase<Accessor>
    {
        public OpenService()
        {
        }
        public OpenService(IDbClient source) : base(new Accessor(source))
        {

        }
        /// <summary>
        /// Each read builds a new Account.Service over Source.
        /// </summary>
        public Account.Service Account => new Account.Service(Source) ;

        public Business.Service Business => new Business.Service(Source);


        /// <summary>
        /// 保安码导入
        /// </summary>
        /// <returns></returns>
        public string AddSecurityCode(SecurityCode[] data)
        {
            //数据匹配
            var parameters = new Dictionary<string, object>();
            var names = new List<string>();
            for (var i = 0; i < data.Length; i++)
            {
                var name = "@code" + i;
                names.Add(name);
                parameters.Add(name, data[i].serial_nbr ?? "");
            }
            string code = $"({names.Join(",")})";
            // The profile for the query and for matching comes only from the first item.
            var profile = data[0]?.Profile;
            parameters.Add("@profile", profile ?? "");
            string sql = $"select * from securitycode  where _profile= @profile and  serial_nbr in {code}";
            List<SecurityCode> exist = new List<SecurityCode>();
            using (var dao = new Accessor())
            {
                exist = dao.Query<SecurityCode>(sql, parameters).ToList();
            }
            //区分出新增和更新
            List<SecurityCode> inlist = new List<SecurityCode>();
            List<SecurityCode> uplist = new List<SecurityCode>();
            if (exist.Count() == 0)
            {
                inlist = data.ToList();
            }
            else
            {
                foreach (var d in data)
                {
                    // A match needs the same serial number and the first item's profile. A matched
                    // item takes the stored Key and a fresh Updated stamp, so Update targets the
                    // existing row.
                    var fs = exist.Find(s => s.serial_nbr == d.serial_nbr && s.Profile == profile);
                    if (fs != null)
                    {
                        d.Key = fs.Key;
                        d.Updated = DateTime.Now.Stamp();
                        uplist.Add(d);
                    }
                    else
                    {
                        inlist.Add(d);
                    }
                }
            }
            using (var dao = new Accessor())
            {
                return dao.InTransaction(() =>
                {
                    // Inserts run first. If they fail, the updates are skipped and the callback
                    // returns the failure message. Otherwise it returns the update's message, or
                    // an empty string when both succeed.
                    Execute data1 = dao.Insert(inlist);
                    if (!data1.Success)
                    {
                        return data1.Message;
                    }
                    Execute data2 = dao.Update(uplist);
                    if (!data2.Success)
                    {
                        return data2.Message; ;
                    }
                    else return "";
                });
            }
        }
    }
}
