/*
 * Serves POST endpoints under api/PackOutputNew that look up pack-output records. The two query
 * actions turn multi-line serial, container and pallet filters into quoted, comma-joined lists and
 * pass them, with the workshop, time range, check number and work order, to a Pot query. They
 * differ in the Pot method called, the model type, and how the result and errors are wrapped.
 * QueryStatus takes no input and returns Pot's status list through Json.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using One;
using Warehouse.DAL.PackOutput;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    [Apewer.AspNetBridge.RoutePrefix("api/PackOutputNew")]
    public partial class PackOutputNewController : BaseController
    {
        /// <summary>
        /// Results are wrapped as an object with a single result property, unlike QueryInfoRRNew,
        /// which returns the bare list.
        /// </summary>
        [Apewer.AspNetBridge.Route("QueryInfoZXNew")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult QueryInfoZXNew(PackOutputControllerModel model)
        {
            try
            {
                // An empty string means no serial filter was given. The same parsing is repeated
                // below for container and pallet numbers.
                string SerialNumSql = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Splits on either line ending, trims each entry and doubles its single
                    // quotes, then removes duplicates and blank entries. For example, "A1\r\nB'2\n
                    // A1 " gives A1 and B''2. Because trimming happens before the blank check, a
                    // line of only spaces is dropped.
                    List<string> SerialNumList = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    SerialNumSql = string.Join("','", SerialNumList);
                    // For the example above, the result is 'A1','B''2'. If every line was blank,
                    // the list is empty and this yields just two quote characters rather than an
                    // empty string.
                    SerialNumSql = "'" + SerialNumSql + "'";
                }
                string ContNoSql = "";
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    List<string> ContainerNumList = model.ContainerNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    ContNoSql = string.Join("','", ContainerNumList);
                    ContNoSql = "'" + ContNoSql + "'";
                }
                string PackBoxNoSql = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    List<string> PalletNumList = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    PackBoxNoSql = string.Join("','", PalletNumList);
                    PackBoxNoSql = "'" + PackBoxNoSql + "'";
                }
                // The three list strings are passed already quoted. The other filters are passed
                // through from the model unchanged.
                List<object> result = Pot.QueryInfoZX(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, SerialNumSql, ContNoSql, PackBoxNoSql, model.Checkno, model.WorkOrder);
                return Success(new { result });
            }
            catch (Exception ex)
            {
                // Passes the whole exception to Failure, whereas QueryInfoRRNew passes only its
                // message.
                return Failure(ex);
            }
        }

        /// <summary>
        /// Uses the same parsing as QueryInfoZXNew but binds a PackOutputNewModel and calls
        /// QueryInfoRR.
        /// </summary>
        [Apewer.AspNetBridge.Route("QueryInfoRRNew")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult QueryInfoRRNew(Model.PackOutputNewModel model)
        {
            try
            {
                string SerialNumSql = "";
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    List<string> SerialNumList = model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    SerialNumSql = string.Join("','", SerialNumList);
                    SerialNumSql = "'" + SerialNumSql + "'";
                }
                string ContNoSql = "";
                if (!string.IsNullOrEmpty(model.ContainerNum))
                {
                    List<string> ContainerNumList = model.ContainerNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    ContNoSql = string.Join("','", ContainerNumList);
                    ContNoSql = "'" + ContNoSql + "'";
                }
                string PackBoxNoSql = "";
                if (!string.IsNullOrEmpty(model.PalletNum))
                {
                    List<string> PalletNumList = model.PalletNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList().Select(x => { return x.Trim().Replace("'", "''"); }).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    PackBoxNoSql = string.Join("','", PalletNumList);
                    PackBoxNoSql = "'" + PackBoxNoSql + "'";
                }
                List<object> result = Pot.QueryInfoRR(model.WorkShop, model.TestTimeBegin, model.TestTimeEnd, SerialNumSql, ContNoSql, PackBoxNoSql, model.Checkno, model.WorkOrder);
                // Hands the list itself to Success, with no wrapping object.
                return Success(result);
            }
            catch (Exception ex)
            {
                return Failure(ex.Message);
            }
        }

        /// <summary>
        /// Takes no request body.
        /// </summary>
        [Apewer.AspNetBridge.Route("QueryStatus")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult QueryStatus()
        {
            // There is no try/catch here, so any exception from QueryStatus propagates instead of
            // going through Failure. The list is sent with Json rather than Success.
            List<object> result = Pot.QueryStatus();
            return Json(result);
        }
    }
}
