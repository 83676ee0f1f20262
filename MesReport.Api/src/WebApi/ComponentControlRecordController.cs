/*
 * Exposes two POST endpoints for component control records. The first normalises a multi-line
 * serial number filter into a quoted, comma-separated list before passing the model to the shared
 * data-access object. The second returns step-number details and takes no input. Both turn any
 * exception into a failure response.
 */
using Warehouse.DAL.Report;
using Warehouse.DAL.Report.ComponentControlRecordDal;
using Warehouse.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Apewer.AspNetBridge;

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
                    // Example: "A1\n A1 \nB'2\n  " splits into four lines. Trimming and doubling
                    // quotes gives A1, A1, B''2 and an empty string, and Distinct plus the empty
                    // filter leave A1 and B''2.
                    List<string> list = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    model.SerialNum = string.Join("','", list);
                    // The example becomes 'A1','B''2'. If every line was blank, the list is empty
                    // and the value is just two quote marks.
                    model.SerialNum = "'" + model.SerialNum + "'";
                }

                List<object> result = new List<object>();
                result = CCRD.QueryInfo(model).ToList();
                // Unlike QueryOperator, the rows are wrapped in DataContent, so the two endpoints
                // return differently shaped payloads.
                return this.Success(new DataContent<List<object>>(result));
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
