/*
 * Removes duplicate query rows by their 组件编号 text and returns the remaining rows sorted by that
 * code, for the data query controller that owns a DataQueryDal.
 */
using Apewer;
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using Warehouse.DAL.YL;
using Warehouse.WebApi;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi.YL
{
    /// <summary>
    /// 数据查询优化
    /// </summary>
    public class DataQueryNewController : BaseController
    {
        private DataQueryDal DT = new DataQueryDal();

        #region 数据查询


        #region 数据去重
        /// <summary>
        /// Null rows and rows whose code text is null or empty are dropped, and the first row seen
        /// for each code wins; for codes B, A, B the result is the A row followed by the first B
        /// row.
        /// </summary>
        private List<object> Deduplicate(List<object> res)
        {
            Dictionary<string, dynamic> dic = new Dictionary<string, dynamic>(res.Count);

            foreach (dynamic r in res)
            {
                if (r == null) continue;

                var code = Extensions.GetText(r.组件编号);
                if (!string.IsNullOrEmpty(code) && !dic.ContainsKey(code))
                {
                    dic.Add(code, r);
                }
            }

            // Sorts with the default string comparer, so the output order depends on the codes and
            // not on the order of the input.
            var keys = new List<string>(dic.Keys);
            keys.Sort();

            var ret = new List<object>(keys.Count);
            foreach (var key in keys)
                ret.Add(dic[key]);

            return ret;
        }
        #endregion
        #endregion

    }

}
