/*
 * Exposes HTTP actions on this partial controller, each of which forwards its request values to
 * one method of the shared scp member and wraps the result. Every action has the same shape: make
 * one scp call, return Success with the result under a data property, and turn any exception into
 * Failure(ex). Callers therefore always get a response object rather than an unhandled error. The
 * actions hold no state of their own beyond scp.
 */
using Apewer.AspNetBridge;
using System;
using System.Web;
using Warehouse.WebApi.Model;
using Warehouse.DAL.WOFinsihStatus;
using Newtonsoft.Json;
using One;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        [Route("getFinalGrade")]
        [HttpPost]
        public IHttpActionResult GetFinalGrade(WOFinishStatusModel model)
        {
            try
            {
                // WorkOrder and Customer are passed unchecked; a null model throws here and is
                // reported through the catch below.
                var result = scp.GetGradeOption(model.WorkOrder, model.Customer);
                // Nesting the result under data gives clients a fixed property name to read,
                // whatever type scp returns.
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                // Catching every Exception means failures inside scp never escape the action; they
                // are always answered with Failure.
                return Failure(ex);
            }
        }

        [Route("getAllWorkorder")]
        [HttpGet]
        public IHttpActionResult GetAllWorkorder()
        {
            try
            {
                // Takes no input, so the response depends only on what scp returns.
                var result = scp.GetWorkorderOption();
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [Route("getLineOption")]
        [HttpGet]
        public IHttpActionResult GetLineOption()
        {
            try
            {
                var result = scp.GetLineOption();
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [Route("getLocationOption")]
        [HttpGet]
        public IHttpActionResult getLocationOption(string Line = "")
        {
            try
            {
                // Line defaults to an empty string when the query omits it, and it reaches scp
                // unchanged with no filtering here.
                var result = scp.getLocationOption(Line);
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [Route("getSeparatorLineOption")]
        [HttpGet]
        public IHttpActionResult GetSeparatorLineOption()
        {
            try
            {
                var result = scp.GetSeparatorLineOption();
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        [Route("getSeparatorLineOptionCJ")]
        [HttpGet]
        public IHttpActionResult GetSeparatorLineOptionCJ(string areaCode = "")
        {
            try
            {
                // areaCode defaults to an empty string, like Line above, and is forwarded as
                // given.
                var result = scp.GetSeparatorLineOptionCJ(areaCode);
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }

        /// <summary>
        /// 获取工单/等级对应的编码
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        [Route("GetWOGradeDetail")]
        public IHttpActionResult GetWOGradeDetail(WOFinsihStatusdetailModel model)
        {
            try
            {
                // The four values are forwarded in this order with no range check, so a
                // TestTimeBegin later than TestTimeEnd reaches scp as sent.
                var result = scp.GetWOGradeDetail(model.WorkOrder, model.Grade, model.TestTimeBegin, model.TestTimeEnd);
                return Success(new
                {
                    data = result
                });
            }
            catch (Exception ex)
            {
                return Failure(ex);
            }
        }
    }
}
