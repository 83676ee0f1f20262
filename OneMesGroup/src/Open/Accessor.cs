/*
 * Data access for open-interface apps, finding one by its token among rows with _flag = 1.
 */
using Apewer.Source;
using System.Linq;

namespace One.MesGroup.Open
{

    /// <summary>开放接口的数据访问。</summary>
    public class Accessor : AccessorBase
    {

        public Accessor() { }

        public Accessor(IDbClient source) : base(source) { }

        /// <summary>按令牌获取应用，不存在时返回 null。</summary>
        public App GetAppByToken(string token)
        {
            // The token is bound as a parameter, not joined into the SQL text.
            var sql = "select * from " + Table<App>() + " where _flag = 1 and token = @token";
            return Query<App>(sql, new { token }).FirstOrDefault();
        }

    }

}
