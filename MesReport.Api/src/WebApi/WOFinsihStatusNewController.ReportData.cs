/*
 * Serves work-order finish-status report queries over HTTP POST from a dynamic request body that
 * carries paging and filter fields. Each action first calls GetBHWrStatisticsin to get a total
 * count and a collection of records, and passes any returned records, with the request user, to
 * WOFinishStatus.InsertData. It then calls GetWoFinish for one page of rows. The "New" paths send
 * rows through Do, which keeps only measurement detail entries whose high value differs from the
 * row's own reading. ExportExcel dispatches on data.Task to either record statistics or build a
 * file through the Excel helpers.
 */
using One.MesReport.Web;
namespace Warehouse.WebApi {
    using Apewer.AspNetBridge;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using One.MesReport;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    public partial class WOFinsihStatusNewController : BaseController
    {
        /// <summary>
        /// Holds the last page of rows fetched by GetReportDataListNew.
        /// </summary>
        private List<One.MesReport.BadDto> badDtos;

        [HttpPost]
        [Route("GetReportDataList")]
        public object GetReportDataList(dynamic data)
        {
            // Page and size are cast straight from the body, so a missing or non-numeric field
            // fails at the cast rather than later.
            int num1 = (int) data.page;
            int num2 = (int) data.size;
            ReadOnlyCollection<One.MesReport.BadDto> badDtos;
            // The count becomes data.total in the response, and badDtos arrives through the out
            // parameter and is read for Count immediately.
            long totCnt = this.Instance.GetBHWrStatisticsin(One.MesReport.Util.GetValueOrNull(data.serialNbr), One.MesReport.Util.GetValueOrNull(data.lotNbr), One.MesReport.Util.GetValueOrNull(data.startTime), One.MesReport.Util.GetValueOrNull(data.endTime), One.MesReport.Util.GetValueOrNull(data.operation), One.MesReport.Util.GetValueOrNull(data.status), One.MesReport.Util.GetValueOrNull(data.channel), out badDtos);
            // Records are written only when the statistics call returned at least one, tagged with
            // the requesting user.
            if (badDtos.Count > 0)
            {
                WOFinishStatus.Instance().InsertData(badDtos, One.MesReport.Util.GetValueOrNull(data.user));
            }
            // The page number is turned into a string and passed through GetValueOrNull, while
            // size is passed as an int.
            List<One.MesReport.BadDto> list = this.Instance.GetWoFinish(One.MesReport.Util.GetValueOrNull(data.serialNbr), One.MesReport.Util.GetValueOrNull(data.lotNbr), One.MesReport.Util.GetValueOrNull(data.startTime), One.MesReport.Util.GetValueOrNull(data.endTime), One.MesReport.Util.GetValueOrNull(data.operation), One.MesReport.Util.GetValueOrNull(data.status), One.MesReport.Util.GetValueOrNull(data.channel), One.MesReport.Util.GetValueOrNull(Convert.ToString(num1)), num2);
            // The outer records, total and page values are fixed; the real count is totCnt inside
            // data.
            return new { records = 1, total = 8, page = 1, data = new { total = totCnt, rows = list } };
        }

        [HttpPost]
        [Route("GetReportDataListNew")]
        public object GetReportDataListNew(dynamic data)
        {
            int num1 = (int) data.page;
            int num2 = (int) data.size;
            ReadOnlyCollection<One.MesReport.BadDto> badDtos;
            long totCnt = this.Instance.GetBHWrStatisticsin (One.MesReport.Util.GetValueOrNull (data.serialNbr), One.MesReport.Util.GetValueOrNull (data.lotNbr), One.MesReport.Util.GetValueOrNull (data.startTime), One.MesReport.Util.GetValueOrNull (data.endTime), One.MesReport.Util.GetValueOrNull (data.operation), One.MesReport.Util.GetValueOrNull (data.status), One.MesReport.Util.GetValueOrNull (data.channel), out badDtos);
            if (badDtos.Count > 0)
            {
                WOFinishStatus.Instance().InsertData(badDtos, One.MesReport.Util.GetValueOrNull(data.user));
            }
            List<One.MesReport.BadDto> list = this.Instance.GetWoFinish(One.MesReport.Util.GetValueOrNull(data.serialNbr), One.MesReport.Util.GetValueOrNull(data.lotNbr), One.MesReport.Util.GetValueOrNull(data.startTime), One.MesReport.Util.GetValueOrNull(data.endTime), One.MesReport.Util.GetValueOrNull(data.operation), One.MesReport.Util.GetValueOrNull(data.status), One.MesReport.Util.GetValueOrNull(data.channel), One.MesReport.Util.GetValueOrNull(Convert.ToString(num1)), num2);
            this.badDtos = list;
            // Differs from GetReportDataList only in returning Do's filtered detail entries as
            // rows instead of the raw page.
            return new { records = 1, total = 8, page = 1, data = new { total = totCnt, rows = this.Do(list) } };
        }

        [HttpPost]
        [Route("ExportExcel")]
        public object ExportExcel(dynamic data)
        {
            int page = (int) data.page;
            int size = (int) data.size;
            // FirstLoad and Requery only record statistics; because no later branch matches them,
            // the method then returns null.
            if (data.Task == "FirstLoad" || data.Task == "Requery")
            {
                ReadOnlyCollection<BadDto> badDtos;
                var totCnt = Instance.GetBHWrStatisticsin(
                        One.MesReport.Util.GetValueOrNull(data.serialNbr), 
                        One.MesReport.Util.GetValueOrNull(data.lotNbr),
                        One.MesReport.Util.GetValueOrNull(data.startTime), 
                        One.MesReport.Util.GetValueOrNull(data.endTime),
                        One.MesReport.Util.GetValueOrNull(data.operation), 
                        One.MesReport.Util.GetValueOrNull(data.status), 
                        One.MesReport.Util.GetValueOrNull(data.channel), out badDtos);
                if (badDtos.Count > 0)
                {
                    WOFinishStatus.Instance().InsertData(badDtos, One.MesReport.Util.GetValueOrNull(data.user));
                }
            }
            if(data.Task == "ExportExcel")
            {
                // Filters here go through Convert.ToString rather than GetValueOrNull, unlike the
                // list actions.
                List<BadDto> source = Instance.GetWoFinish(Convert.ToString(data.serialNbr), Convert.ToString(data.lotNbr),
                    Convert.ToString(data.startTime), Convert.ToString(data.endTime),
                    Convert.ToString(data.operation), Convert.ToString(data.status), Convert.ToString(data.channel),
                    Convert.ToString(page), size);
                var wo = new List<DefaultDetailResponse>();
                foreach (dynamic item in source)
                {
                    // Detail is fetched for every row sharing this row's serial, then narrowed to
                    // entries matching its serial, defect type and defect group.
                    var wo2 = WOFinishStatus.Instance().GetSerialDataNew(source.Where(s => s.serial_nbr == item.serial_nbr).ToList());
                    wo.AddRange(wo2.Where(s => s.serialNbr == item.serial_nbr && s.defectType == item.defect_type_desc && s.defectGroup == item.defect_group_desc));
                }
                // Only the file name produced by the Excel helper is returned.
                return new { file_name = Excel.WOFinishBadInfoNew(wo) };
            }
            if(data.Task == "DownLoad")
            {
                List<BadDto> source = Instance.GetWoFinish(Convert.ToString(data.serialNbr), Convert.ToString(data.lotNbr), Convert.ToString(data.startTime), Convert.ToString(data.endTime), Convert.ToString(data.operation), Convert.ToString(data.status), Convert.ToString(data.channel), Convert.ToString(page), size);
                // DownLoad writes the raw page, while DownloadNew writes the same page after Do.
                return new { file_name = Excel.WOFinishBadInfo(source.ToList()) };
            }
            if (data.Task == "DownloadNew")
            {
                List<BadDto> source = Instance.GetWoFinish(Convert.ToString(data.serialNbr), Convert.ToString(data.lotNbr), Convert.ToString(data.startTime), Convert.ToString(data.endTime), Convert.ToString(data.operation), Convert.ToString(data.status), Convert.ToString(data.channel), Convert.ToString(page), size);
                return new { file_name = Excel.WOFinishBadInfo(this.Do(source.ToList())) };
            }

            // Any other Task value yields null.
            return null;
        }

        /// <summary>
        /// Fetches detail for the whole list in one call, removes the entries flagged below, and
        /// then gathers the remaining entries for each row.
        /// </summary>
        public List<DefaultDetailResponse> Do(List<BadDto> list)
        {
            var Param = WOFinishStatus.Instance().GetSerialDataNew(list);
            // An entry is flagged when every test holds: for the four named descriptions, high
            // must equal the power, refPower, lowReturnLoss or lowInsert value of the first row
            // with that serial, and any other description passes automatically. For example, an
            // "Insertion Loss, dB" entry with high 0.3 is flagged when lowInsert is 0.3 but not
            // when it is 0.5.
            var newParam = Param.Where((s) => (s.description== "Measured(DUT)power, dBm" ? s.high == ((dynamic)list.Where(item => item.serial_nbr == s.serialNbr).FirstOrDefault()).power : 1 == 1) &&
            (s.description == "Measured(REF)power, dBm" ? s.high == ((dynamic)list.Where(item => item.serial_nbr == s.serialNbr).FirstOrDefault()).refPower : 1 == 1) &&
            (s.description == "Optical Return Loss, dB" ? s.high == ((dynamic)list.Where(item => item.serial_nbr == s.serialNbr).FirstOrDefault()).lowReturnLoss : 1 == 1) &&
            (s.description == "Insertion Loss, dB" ? s.high == ((dynamic)list.Where(item => item.serial_nbr == s.serialNbr).FirstOrDefault()).lowInsert : 1 == 1)).ToList();
            // After removing the flagged entries, only entries with the four descriptions whose
            // high differs from the row's value remain. Entries with any other description were
            // flagged and are gone.
            var resultData = Param.Where(i => !(newParam.Contains(i))).ToList();
            var newData = new List<DefaultDetailResponse>();
            foreach (dynamic item in list)
            {
                // Rows with the same serial, defect type and group add the same entries again.
                newData.AddRange(resultData.Where(s => s.serialNbr == item.serial_nbr && s.defectType == item.defect_type_desc && s.defectGroup == item.defect_group_desc));
            }
            return newData;
        }
    }
}
