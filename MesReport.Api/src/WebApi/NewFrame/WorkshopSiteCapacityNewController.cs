/*
 * Serves the HTTP endpoints for workshop site capacity PC configuration. The two reads return the
 * data layer's string result, or a fixed error text on any exception. The two writes parse a JSON
 * string parameter into a DataTable and pass it to the data layer. GetWorking wraps a list in a
 * success envelope, and any exception in these three goes through Failure.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json;
using Warehouse.DAL;

namespace Warehouse.WebApi.NewFrame
{
    /// <summary>
    /// 工区产能的查询
    /// </summary>
    [RoutePrefix("api/WorkshopSiteCapacityNew")]
    public partial class WorkshopSiteCapacityNewController : BaseController
    {

        [HttpGet, Route("PcConfiguration")]
        public string PcConfiguration()
        {
            try
            {
                return WorkshopSiteCapacityDal.GetPcAreas();
            }
            catch (Exception ex)
            {
                // The exception detail is dropped, so callers get a plain text body instead of an
                // error status and must check for this exact text.
                return "查询异常";
            }
        }

        [HttpGet, Route("PcByType")]
        public string PcConfiguration(string type)
        {
            try
            {
                return WorkshopSiteCapacityDal.GetPcForType(type);
            }
            catch (Exception ex)
            {
                return "查询异常";
            }
        }

        [HttpPost, Route("SavePcConfiguration")]
        public IHttpActionResult SavePcConfiguration(string list)
        {


            try
            {
                // The new list is parsed before the old configuration is deleted, so invalid JSON
                // leaves the stored configuration in place.
                // A null or empty list yields a null or empty table here, which is rejected before
                // anything is deleted.
                DataTable model = (DataTable)JsonConvert.DeserializeObject(list, typeof(DataTable));
                if (model == null || model.Rows.Count == 0)
                {
                    // The catch below turns this ArgumentException into a Failure response.
                    throw new ArgumentException("配置数据为空", "list");
                }



                WorkshopSiteCapacityDal.SavePcConfig(model);

                return Success(new { code = 1 });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }


        }


        [HttpPost, Route("SetPcConfiguration")]
        public IHttpActionResult SetPcConfiguration(string list)
        {
            try
            {
                // Unlike SavePcConfiguration, there is no empty check here, so a null or rowless
                // table still reaches SetPcConfig.
                DataTable model = (DataTable)JsonConvert.DeserializeObject(list, typeof(DataTable));

                WorkshopSiteCapacityDal.SetPcConfig(model);

                return Success(new { code = 1 });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }


        }

        [HttpGet, Route("GetWorking")]
        public IHttpActionResult GetWorking()
        {


            try
            {
                List<object> model = WorkshopSiteCapacityDal.GetWorking();

                // The list goes under the code key, whereas the write endpoints put 1 there.
                return Success(new { code = model });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }


        }


        /// <summary>
        /// Builds an empty grid whose first column, named by a single space, holds row labels.
        /// Column headers come from dt1 descriptions and row labels from dt2. For example, two dt1
        /// rows and three dt2 rows give three columns and three rows, with only the label cell
        /// filled. Duplicate dt1 descriptions make Columns.Add throw.
        /// </summary>
        public DataTable ToTable(DataTable dt1, DataTable dt2)
        {

            DataTable dt = new DataTable();
            dt.Columns.Add(" ");
            for (int i = 0; i < dt1.Rows.Count; i++)
            {
                dt.Columns.Add(dt1.Rows[i]["descriptions"].ToString());
            }

            for (int j = 0; j < dt2.Rows.Count; j++)
            {
                DataRow k = dt.NewRow();
                k[0] = dt2.Rows[j]["descriptions"].ToString();
                dt.Rows.Add(k);
            }

            return dt;
        }
    }
}
