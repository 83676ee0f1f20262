/*
 * Carries an array of dynamic rows for downloading a final power test report.
 */
using Apewer;
using One;

using System.ComponentModel.DataAnnotations;
namespace One.MesReport {
    public class DownloadFinalPowerTestReportModel {

        public dynamic[] DownloadDataList { get; set; }
    }
}
