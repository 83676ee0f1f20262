    /*
     * Answers a quality-check lookup over a posted model: a multi-line serial number text is
     * turned into a single-quoted, comma-separated list and written back into the model before the
     * query runs. The query method is chosen by the configured profile name, and each row it
     * returns is patched so that every listed field with empty text shows "-" instead. The rows
     * are returned in a success envelope, and any exception along the way becomes a failure
     * response.
     */
    using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Apewer;
using Apewer.AspNetBridge;
using Apewer.Data;
using Apewer.Internals;
using Apewer.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using One.MesReport.Model;
using Warehouse.WebApi.Model;

namespace Warehouse.WebApi
{
    public partial class QCCNewController : BaseController
    {
        [HttpPost, Route("QueryQCYLInfoNew")]
        public IHttpActionResult QueryQCYLInfoNew(QCNewModel model)
        {
            try
            {
               // Stays empty and is not written back to the model when no serial text was posted,
               // so the query sees SerialNum as it arrived.
               string panelnumbers = "";
                //过滤掉空的行
                if (!string.IsNullOrEmpty(model.SerialNum))
                {
                    // Lines split on CRLF or LF, are trimmed, and have each single quote doubled
                    // so the value can sit inside quotes; duplicates are dropped before blanks,
                    // and the blank filter also removes lines that held only spaces. For example,
                    // "A1\r\n A2 \nA1\nO'B" gives A1, A2, O''B.
                    var listnum = (model.SerialNum.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries).ToList()).Select(x => x.Trim().Replace("'", "''")).Distinct().Where(s => !string.IsNullOrEmpty(s)).ToList();
                    panelnumbers = string.Join("','", listnum);
                    // Join puts quotes only between items, so the outer pair is added here; the
                    // example above becomes 'A1','A2','O''B'.
                    panelnumbers = "'" + panelnumbers + "'";
                    
                    // SerialNum now carries the quoted list in place of the raw text, so the query
                    // methods receive the prepared form.
                    model.SerialNum = panelnumbers;
                }

                var result = new List<dynamic>();
                // The profile name is matched exactly against this one value; every other profile,
                // including an empty one, takes the else branch.
                if (OneProgram.ProfileName == "蚌埠英利")
                {
                    result = qc.QueryQCInfonewforBBYL(model) ;
                }
                else
                {
                    result = qc.QueryQCYLInfonew(model);
                }

                // Rows are dynamic, so each field is read and set by name at run time; a row
                // without one of these members or without settable members throws, and the catch
                // below turns that into a failure.
                foreach (var item in result)
                {
                    // Each check takes the field's text through GetText and replaces it with "-"
                    // only when that text is null or empty; fields with content are left
                    // unchanged.
                    if (string.IsNullOrEmpty(Extensions.GetText(item.serial_nbr)))
                    {
                        item.serial_nbr = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.wks_id)))
                    {
                        item.wks_id = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.worktime)))
                    {
                        item.worktime = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.supplier)))
                    {
                        item.supplier = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.attr_value)))
                    {
                        item.attr_value = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.sale_order)))
                    {
                        item.sale_order = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.schedule_nbr)))
                    {
                        item.schedule_nbr = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.dqstatus)))
                    {
                        item.dqstatus = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.final_grade)))
                    {
                        item.final_grade = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.process_code_desc)))
                    {
                        item.process_code_desc = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.defect_type_name)))
                    {
                        item.defect_type_name = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.defect_position)))
                    {
                        item.defect_position = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.remark)))
                    {
                        item.remark = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.according_std)))
                    {
                        item.according_std = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.hstatus)))
                    {
                        item.hstatus = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.hperson)))
                    {
                        item.hperson = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.htime)))
                    {
                        item.htime = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.rstatus)))
                    {
                        item.rstatus = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.rperson)))
                    {
                        item.rperson = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.rtime)))
                    {
                        item.rtime = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.mperson)))
                    {
                        item.mperson = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.mtime)))
                    {
                        item.mtime = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.exterior_grade)))
                    {
                        item.exterior_grade = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.el_grade)))
                    {
                        item.el_grade = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.original_exterior_grade)))
                    {
                        item.original_exterior_grade = "-";
                    }
                    if (string.IsNullOrEmpty(Extensions.GetText(item.original_el_grade)))
                    {
                        item.original_el_grade = "-";
                    }
                }
               

                // The patched list is wrapped as-is, so the response keeps the row order the query
                // method returned.
                return Success(new DataContent<List<dynamic>>(result));
            }
            catch (Exception e)
            {
                // This also covers errors thrown from the query methods, so the endpoint answers
                // with a failure instead of letting the exception escape.
                return Failure(e);
            }
        }



    }
    
}
