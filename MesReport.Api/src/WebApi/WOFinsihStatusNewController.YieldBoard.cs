/*
 * Exposes MES report endpoints for scrap, NG detail, QC test yield and work-order progress, each
 * taking a DefaultListQuery from the request body. Each action makes one service call and wraps
 * the result, either in DefaultResult as Data or in DefaultListResult as Count plus List. Some
 * actions pass the whole query to HttpMesReportService. The rest copy its date range, shift,
 * number and ippsOrder into a new ScrapDto for HttpMesCommonService. The actions share no state,
 * and the four scrap and over-seven list actions also derive a visualOperator filter from the
 * shift.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer.AspNetBridge;
using Apewer;
using One;
using One.MesReport.Web;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        #region 良品
        /// <summary>
        /// 报废查询
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("ScrapList")]
        public DefaultResult<ScrapResponses> ScrapList([FromBody] DefaultListQuery query)
        {
            // The whole query object goes to HttpMesReportService unchanged, unlike the
            // ScrapDto-based actions below that copy only selected fields, and the result is
            // placed in Data as returned.
            return new DefaultResult<ScrapResponses>()
            {
                Data = HttpMesReportService.ScrapList(query)
            };
        }

        /// <summary>
        /// 一车超过7片
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("Handle7List")]
        public DefaultResult<Handle7Responses> Handle7List([FromBody] DefaultListQuery query)
        {
            // Same pass-through pattern as ScrapList: no fields are copied or derived here, so any
            // filtering depends on what the query carries.
            return new DefaultResult<Handle7Responses>()
            {
                Data = HttpMesReportService.Handle7List(query)
            };
        }

        /// <summary>
        /// 不良品明细,GoodQuerySN DefaultListQuery
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("NgDetailList")]
        public DefaultResult<SnBadResponse> NgDetailList([FromBody] DefaultListQuery query)
        {
            // The full query is forwarded, so every field set by the caller reaches the service,
            // not just the five that ScrapDto carries.
            return new DefaultResult<SnBadResponse>()
            {
                Data = HttpMesReportService.NgDetailList(query)
            };
        }

        #endregion

        /// <summary>
        /// 报废不良品清单
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("ScrapDetailList")]
        public DefaultListResult<BadSnResponse> ScrapDetailList([FromBody] DefaultListQuery query)
        {
            // Starts as null so that any shift other than "B" leaves the visualOperator filter
            // unset in the ScrapDto.
            string visualOperator = null;
            // The string comparison is ordinal and case-sensitive: shift "B" gives visualOperator
            // "B", while "A", "b" or a null shift leave it null.
            if (query.shift == "B")
            {
                visualOperator = "B";
            }
            // Only startDate, endDate, shift, number and ippsOrder are copied from the query, plus
            // the derived visualOperator, and the generic argument sets the element type of the
            // returned list.
            var res = HttpMesCommonService.ScrapDetailList<BadSnResponse>(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder, visualOperator = visualOperator });
            // Count is read from the returned list itself, so it equals the number of rows sent
            // back rather than a separate total, and res must not be null because res.Count is
            // read directly.
            return new DefaultListResult<BadSnResponse>()
            {
                Count = res.Count,
                List = res
            };
        }

        /// <summary>
        /// 报废良品清单
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("ScrapDetailGoodList")]
        public DefaultListResult<ScrapGoodResponse> ScrapDetailGoodList([FromBody] DefaultListQuery query)
        {
            // Same shift rule as ScrapDetailList: visualOperator becomes "B" only when shift is
            // exactly "B", otherwise it stays null.
            string visualOperator = null;
            if (query.shift == "B")
            {
                visualOperator = "B";
            }
            // Builds the same DTO as ScrapDetailList, but the generic argument asks the service
            // for ScrapGoodResponse rows instead of BadSnResponse.
            var res = HttpMesCommonService.ScrapDetailGoodList<ScrapGoodResponse>(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder, visualOperator = visualOperator });
            return new DefaultListResult<ScrapGoodResponse>()
            {
                Count = res.Count,
                List = res
            };
        }

        /// <summary>
        /// 一车超过7片
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("OverseventBadSnList")]
        public DefaultListResult<BadSnResponse> OverseventBadSnList([FromBody] DefaultListQuery query)
        {
            // Same visualOperator derivation as the scrap lists, so shift "B" sends both shift and
            // visualOperator as "B".
            string visualOperator = null;
            if (query.shift == "B")
            {
                visualOperator = "B";
            }
            // This service call takes no type argument, and its result is used directly as the
            // BadSnResponse list.
            var res = HttpMesCommonService.OverseventBadSnList(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder, visualOperator = visualOperator });
            return new DefaultListResult<BadSnResponse>()
            {
                Count = res.Count,
                List = res
            };
        }
        /// <summary>
        /// 一车超过7片
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("OverseventGoodSnList")]
        public DefaultListResult<BadSnResponse> OverseventGoodSnList([FromBody] DefaultListQuery query)
        {
            string visualOperator = null;
            if (query.shift == "B")
            {
                visualOperator = "B";
            }
            var res = HttpMesCommonService.OverseventGoodSnList(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder, visualOperator = visualOperator });
            // A null result gives Count 0 and a null List instead of failing on res.Count, so
            // clients of this route must accept a missing List.
            return new DefaultListResult<BadSnResponse>()
            {
                Count = res != null ? res.Count : 0,
                List = res
            };
        }
        /// <summary>
        /// 报废SN数
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("ScrapSnNbr")]
        public DefaultResult<ScrapSnResponse> ScrapSnNbr([FromBody] DefaultListQuery query)
        {
            // visualOperator is not set here, so it keeps its ScrapDto default even when shift is
            // "B", while the shift itself is still forwarded.
            var res = HttpMesCommonService.ScrapSnNbr(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<ScrapSnResponse>()
            {
                Data = res
            };
        }

        /// <summary>
        /// 合品率看板展示
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QcTestDetailSummaryList_cleaned")]
        public DefaultResult<DefaultSummaryResponse> QcTestDetailSummaryList_cleaned([FromBody] DefaultListQuery query)
        {
            // Builds the same five-field DTO as QcTestDetailSummaryList, so these two routes
            // differ only in which service method they reach.
            var res = HttpMesCommonService.QctestDetailSummaryList_cleaned(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<DefaultSummaryResponse>()
            {
                Data = res
            };
        }

        /// <summary>
        /// 合品率看板展示  公式：良品率=（测试数量-不良数量）/测试数量
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QcTestDetailSummaryList")]
        public DefaultResult<DefaultSummaryResponse> QcTestDetailSummaryList([FromBody] DefaultListQuery query)
        {
            // No arithmetic happens in this action: the summary object from the service is
            // returned as Data without checks.
            var res = HttpMesCommonService.QctestDetailSummaryList(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<DefaultSummaryResponse>()
            {
                Data = res
            };
        }

        /// <summary>
        /// 合品率明细，会自动判断工单，默认前端不传工单 
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QcTestDetailList")]
        public DefaultResult<DefaultDetailResponse> QcTestDetailList([FromBody] DefaultListQuery query)
        {
            // The query goes to the service untouched, including an empty work order, so this
            // action does no work-order lookup of its own.
            return new DefaultResult<DefaultDetailResponse>()
            {
                Data = HttpMesReportService.QcTestDetailList(query)
            };
        }

        /// <summary>
        /// 合品率明细-不良明细  
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QcTestBadDetailList")]
        public DefaultResult<SnBadResponse> QcTestBadDetailList([FromBody] DefaultListQuery query)
        {
            // Pass-through like QcTestDetailList, so the same query body can be reused to fetch
            // the bad-detail rows for a summary.
            return new DefaultResult<SnBadResponse>()
            {
                Data = HttpMesReportService.QcTestBadDetailList(query)
            };
        }

        /// <summary>
        /// 合品率QC测试检验数量，一片SN记算一次，再次依次测试多次。
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QctestDetailSNSummaryList")]
        public DefaultResult<DefaultSummaryResponse> QctestDetailSNSummaryList([FromBody] DefaultListQuery query)
        {
            // No visualOperator is derived for this summary, so shift "B" is forwarded only as the
            // shift field.
            var res = HttpMesCommonService.QctestDetailSNSummaryList(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<DefaultSummaryResponse>()
            {
                Data = res
            };
        }

        /// <summary>
        /// 合品率QC测试检验数量，一片SN记算一次，再次依次测试多次。
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("QctestDetailSNNbr")]
        public DefaultResult<SnSummaryResponse> QctestDetailSNNbr([FromBody] DefaultListQuery query)
        {
            // Builds the same DTO as QctestDetailSNSummaryList, but returns a single
            // SnSummaryResponse in Data instead of a DefaultSummaryResponse.
            var res = HttpMesCommonService.QctestDetailSNNbr(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<SnSummaryResponse>()
            {
                Data = res
            };
        }

        /// <summary>
        /// 合品率QC测试明细
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("BaseDetailSNNbrList")]
        public DefaultListResult<SnBadsResponse> BaseDetailListSNNbr([FromBody] DefaultListQuery query)
        {
            // The route string BaseDetailSNNbrList differs from the method name, so clients must
            // call the route name. Count is read from res directly, so the service must return a
            // list, not null.
            var res = HttpMesCommonService.BaseDetailListSNNbr(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultListResult<SnBadsResponse>()
            {
                Count = res.Count,
                List = res
            };
        }
        /// <summary>
        /// 一车超过7片SN数
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("OverSevenSnNbr")]
        public DefaultResult<SnResponse> OverSevenSnNbr([FromBody] DefaultListQuery query)
        {
            // Returns a single SnResponse in Data built from the five copied query fields, without
            // the visualOperator filter used by the over-seven list actions.
            var res = HttpMesCommonService.OverSevenSnNbr(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultResult<SnResponse>()
            {
                Data = res
            };
        }
        /// <summary>
        /// 工单进度清单，虚拟良品率和直通率根据前端的班次类型进行计算，产出下的在制和完工还有良品率，明细下三率都有
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("WoFinishInfos")]
        public DefaultListResult<WoInfoResponse> WoFinishInfos([FromBody] DefaultListQuery query)
        {
            // The shift is forwarded unchanged and visualOperator is not set, so any rates that
            // depend on shift type come back from the service as they are.
            var res = HttpMesCommonService.WoFinishInfos(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultListResult<WoInfoResponse>()
            {
                Count = res.Count,
                List = res
            };
        }

        /// <summary>
        /// 工单进度清单，计划数量超过20000只的工单
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [Route("ExceedWoFinishInfos")]
        public DefaultListResult<WoInfoResponse> ExceedWoFinishInfos([FromBody] DefaultListQuery query)
        {
            // Sends the same ScrapDto fields as WoFinishInfos, and no plan-quantity threshold is
            // applied in this action itself, so the two routes differ only in the service method
            // called.
            var res = HttpMesCommonService.ExceedWoFinishInfos(new ScrapDto() { startDate = query.startDate, endDate = query.endDate, shift = query.shift, number = query.number, ippsOrder = query.ippsOrder });
            return new DefaultListResult<WoInfoResponse>()
            {
                Count = res.Count,
                List = res
            };
        }
    }
}
