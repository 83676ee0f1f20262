using Warehouse.Common.VirtualDal;
using Warehouse.CoreLib.UnitOfWork;
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.ComponentControlRecordDal;
using Warehouse.Entity;
using Warehouse.WebApi.Encryption;
using Warehouse.WebApi.Model;
using Warehouse.WebApi.Model.SA;
using System;
using Warehouse.DAL.Report.SA;
using Warehouse.Web.Api;
using System.Collections.Generic;
using Warehouse.Common.Linq;
using System.Linq;
using System.Data;
using Apewer.AspNetBridge;
using One.Plugin;

namespace Warehouse.WebApi
{
    [RoutePrefix("api/ComponentControlRecord")]
    public class ComponentControlRecordController : BaseController
    {
        ComponentControlRecordDal CCRD = new ComponentControlRecordDal();


        /// <summary>
        /// 查询
        /// </summary>
        /// <returns>结果</returns>
        [Route("QueryInfo"), HttpPost]
        public IHttpActionResult QueryInfo(ComponentControlRecord model)
        {
            try
            {
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    List<string> list = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    model.SerialNum = string.Join("','", list);
                    model.SerialNum = "'" + model.SerialNum + "'";
                }

                List<object> result = new List<object>();
                result = CCRD.QueryInfo(model).ToList();
                return this.Success(new bf<List<object>>(result));
            }
            catch (Exception EX)
            {
                return this.Failure(EX);
            }
        }

        /// <summary>
        /// 查询工步号详情
        /// </summary>
        /// <returns>结果</returns>
        [Route("QueryOperator"), HttpPost]
        public IHttpActionResult QueryOperator()
        {
            try
            {
                List<object> result = new List<object>();
                result = CCRD.QueryOperator().ToList();
                return this.Success(result);
            }
            catch (Exception EX)
            {
                return this.Failure(EX);
            }
        }
    }
}
