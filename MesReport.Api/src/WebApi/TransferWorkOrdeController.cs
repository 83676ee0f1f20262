/*
 * Looks up barcode details for transfer work orders. The serial and pallet numbers arrive as
 * newline-separated text. Each list is cleaned and rewritten into a quoted, comma-separated list
 * before the model goes to TransferWorkOrderDal.QueryInfo. Rows come back wrapped in a BridgeValue
 * through Success, and any exception becomes a Failure response.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Apewer.AspNetBridge;
using Warehouse.WebApi.Model;
using Apewer;
using Warehouse.DAL.Report.TransferWorkOrderDal;
namespace Warehouse.WebApi
{
    [RoutePrefix("api/TransferWorkOrder")]
    public class TransferWorkOrdeController : BaseController
    {
        TransferWorkOrderDal CRD = new TransferWorkOrderDal();
        /// <summary>
        /// 查找条码信息(7-6)
        /// </summary>
        [HttpPost, Route("QueryInfo")]
        public IHttpActionResult QueryInfoNew(TransferWorkOrderModel model)
        {
            try
            {
				 if (!string.IsNullOrEmpty(model.SerialNum))
                {
                     // Splitting on both "\r\n" and "\n" accepts Windows and Unix line endings
                     // alike.
                     var Lislablenum = model.SerialNum.Split(new string[] { "\r\n" , "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                        //1 把空格去掉
                        //2 把编码去重
                        //3 如果序列编码不为空 查询明细
                        Lislablenum = Lislablenum.Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList(); //去空
                        // For example, the input " A1 \nA1\nB'2" trims, dedupes and escapes to A1
                        // and B''2, and is then joined into 'A1','B''2'.
                        model.SerialNum = string.Join("','", Lislablenum);
                        model.SerialNum = "'" + model.SerialNum + "'";
                }
              
				 if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    // Pallet numbers get exactly the same treatment as serial numbers above.
                    var Lislablenum = model.PalletNum.Split(new string[] { "\r\n" , "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
                    //1 把空格去掉
                    //2 把编码去重
                    //3 如果序列编码不为空 查询明细
                    Lislablenum = Lislablenum.Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList(); //去空
                    model.PalletNum = string.Join("','", Lislablenum);
                    model.PalletNum = "'" + model.PalletNum + "'";
                }
                List<object> dt = new List<object>();
                dt = CRD.QueryInfo(model).ToList();              
                return Success(new BridgeValue<List<object>>(dt) { }, false);
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or from the query are reported through Failure rather
                // than thrown to the caller.
                return Failure(ex);
            }
        }
    }  
}
