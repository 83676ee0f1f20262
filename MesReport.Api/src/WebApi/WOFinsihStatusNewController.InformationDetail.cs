/*
 * Builds the per-serial detail timeline for a work order and process, and returns it as a JSON
 * list of DefaultDetailResponse entries. GetDetailX loads history rows and current rows through
 * DalProvider. It also runs two direct SQL queries for defect-relation and bad-feedback rows, and
 * folds those into a BadDto lookup keyed by id. Each history row then becomes one response entry
 * whose status and texts depend on bad_flag, back_flag and passorfail, with the lookup supplying
 * defect descriptions for failed rows. EscapeText guards every literal placed into SQL text or
 * DataTable filters, and ColumnText reads columns a row's table may lack.
 */
using Apewer.AspNetBridge;
using Apewer.Web;
using Newtonsoft.Json;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using One;
using One.MesReport;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace Warehouse.WebApi
{
    public partial class WOFinsihStatusNewController : BaseController
    {
        /// <summary>
        /// 获取详情
        /// </summary>
        [Route("GetInformationDetailX")]
        [CrossSite]
        [HttpGet]
        [HttpPost]
        public IResult GetDetailX(int? page = null)
        {
            // Authentication is checked before any argument validation or database access.
            Forbid(!Authenticate());

            // page has no usable default, so a missing value ends the call with
            // ArgumentNullException; the value is passed with page_size to the paging query.
            if (page == null)
            {
                throw new ArgumentNullException("page");
            }

            // workorder, line, process and page_size are controller members rather than
            // parameters; only a blank workorder is rejected here, while line and process go
            // through as they are.
            if (string.IsNullOrWhiteSpace(workorder))
            {
                throw new ArgumentNullException("workorder");
            }
            UserInfo userInfo = GetUserInfo();
            // isAdmin only affects doingStatus on rework and failure rows, where non-admin users
            // get "umUser" instead of a History status; passing rows ignore it.
            bool isAdmin = new U9Helper().GetCkAdmin(userInfo.LoginName, "WIPUsed");
            List<DefaultDetailResponse> list = new List<DefaultDetailResponse>();
            // The data set must carry at least two tables: Tables[0] holds the history rows walked
            // below, and Tables[1] holds the current rows, emitted only when a reworked row ends
            // the walk.
            DataSet ds = DalProvider.Create().GetWOSerialDetail(line, process, workorder, page.Value, page_size);
            DataTable dt = ds.Tables[0];
            var cur = ds.Tables[1];

            // Defect-type names come from a correlated subquery, where isnull turns a missing type
            // into an empty string, and ewrite_date is renamed so it fills defect_out_date.
            string sql = string.Format(@"SELECT id,defect_id,serial_nbr,defect_date,ewrite_date as defect_out_date,defect_describe,defect_remark,
                                        isnull((select type_name from _defect_type where defect_type_id=_serial_defect_relation.defect_type_id),'') as defect_desc
                                        FROM _serial_defect_relation WHERE  workorder='{0}' and process='{1}'", EscapeText(workorder), EscapeText(process));
            var dtMoreDefect = DbHelperSQL.GetDataTable(sql);

            // Bad-feedback rows get position and description names in the same way; only id,
            // serial_nbr, bad_position_id and position_desc are read from them below.
            string _sql = string.Format(@"SELECT id,serial_nbr,bad_time,bad_position_id,isnull((select position_desc from _bad_position where bad_position_id=_bad_feekback.bad_position_id),'') as position_desc,bad_describe_id,isnull((select describe_desc from _defect_describe where defect_describe_id=_bad_feekback.bad_describe_id),'') as desc_desc
                                        FROM _bad_feekback WHERE  workorder='{0}' and process='{1}'", EscapeText(workorder), EscapeText(process));
            var _dtMoreBadDefect = DbHelperSQL.GetDataTable(_sql);

            // dto is the in-memory lookup later joined to history rows through BadDto.id, which
            // holds either a defect-relation id or a bad-feedback id.
            List<One.MesReport.BadDto> dto = new List<One.MesReport.BadDto>();
            if (dtMoreDefect.Rows.Count > 0)
            {
                for (int i = 0; i < dtMoreDefect.Rows.Count; i++)
                {
                    string defect_id = dtMoreDefect.Rows[i]["defect_id"].ToString();
                    string serial_nbr = dtMoreDefect.Rows[i]["serial_nbr"].ToString();
                    // Only the first row for each defect_id and serial_nbr pair creates a BadDto,
                    // and the pair's other rows are carried in its DefectDetail list. For
                    // instance, three rows of defect "D1" on serial "S9" give one BadDto with
                    // three DefectDetail items, taking id and dates from the first row.
                    var d = dto.FirstOrDefault(s => s.defect_id == defect_id && s.serial_nbr == serial_nbr);
                    if (d == null)
                    {
                        // DataTable.Select uses the same quote-doubling rule as SQL literals, so
                        // EscapeText also keeps a value containing an apostrophe from breaking
                        // this filter expression.
                        var _dtMore = dtMoreDefect.Select(string.Format("defect_id='{0}' and serial_nbr='{1}'", EscapeText(defect_id), EscapeText(serial_nbr)));
                        // The position and describe fields are read through ColumnText because the
                        // defect query does not select those columns, so on these rows they come
                        // out as empty strings. feekback copies defect_remark here.
                        dto.Add(new One.MesReport.BadDto
                        {
                            id = dtMoreDefect.Rows[i]["id"].ToString(),
                            serial_nbr = dtMoreDefect.Rows[i]["serial_nbr"].ToString(),
                            defect_id = dtMoreDefect.Rows[i]["defect_id"].ToString(),
                            defect_date = dtMoreDefect.Rows[i]["defect_date"].ToString(),
                            defect_out_date = dtMoreDefect.Rows[i]["defect_out_date"].ToString(),
                            defect_desc = dtMoreDefect.Rows[i]["defect_desc"].ToString(),
                            defect_describe=dtMoreDefect.Rows[i]["defect_describe"].ToString(),
                            defect_remark=dtMoreDefect.Rows[i]["defect_remark"].ToString(),
                            feekback = dtMoreDefect.Rows[i]["defect_remark"].ToString(),
                            DefectDetail = _dtMore.Select(s => new DefectDetail
                            {
                                defect_id = s["defect_id"].ToString(),
                                defect_position_id = ColumnText(s, "defect_position_id"),
                                defect_position_desc = ColumnText(s, "defect_position_desc"),
                                defect_describe_id = ColumnText(s, "defect_describe_id"),
                                defect_describe_desc = ColumnText(s, "defect_describe_desc"),
                                defect_describe_report_desc = ColumnText(s, "defect_describe_report_desc"),
                                defect_position_group = ColumnText(s, "defect_position_group")
                            }).ToList()
                        });
                    }
                }
            }

            if (_dtMoreBadDefect.Rows.Count > 0)
            {
                for (int i = 0; i < _dtMoreBadDefect.Rows.Count; i++)
                {
                    string bad_feekback_id = _dtMoreBadDefect.Rows[i]["id"].ToString();
                    string serial_nbr = _dtMoreBadDefect.Rows[i]["serial_nbr"].ToString();
                    var d = dto.FirstOrDefault(s => s.bad_feekback_id == bad_feekback_id && s.serial_nbr == serial_nbr);
                    if (d == null)
                    {
                        var _dtMore = _dtMoreBadDefect.Select(string.Format("id='{0}' and serial_nbr='{1}'", EscapeText(bad_feekback_id), EscapeText(serial_nbr)));
                        // Feedback entries take their id from _bad_feekback.id and carry the fixed
                        // feekback text, which sets them apart from defect-relation entries in
                        // dto.
                        dto.Add(new One.MesReport.BadDto
                        {
                            id = _dtMoreBadDefect.Rows[i]["id"].ToString(),
                            serial_nbr = _dtMoreBadDefect.Rows[i]["serial_nbr"].ToString(),
                            bad_position_id = _dtMoreBadDefect.Rows[i]["bad_position_id"].ToString(),
                            bad_position_desc = _dtMoreBadDefect.Rows[i]["position_desc"].ToString(),
                            feekback = "是不良位置返工单"
                        });
                    }
                }
            }

            // lastDoing holds the rework entry only long enough to add it, because the walk ends
            // as soon as one is built.
            DefaultDetailResponse lastDoing = null;

            // With no history rows the method falls through and returns an empty list with the
            // same success code.
            if (dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Rows split three ways: bad_flag "Y" rows are rework records, other rows with
                    // passorfail "N" are failures, and all remaining rows are pass records.
                    if (row["bad_flag"].ToString() == "Y")
                    {
                        String _bad_point_desc = "";
                        // bad_point_desc maps to a grade suffix appended to doingName: "B1" gives
                        // "(1级品)", "B2" gives "(2级品)", and "B0" or any other value gives nothing.
                        if (row["bad_point_desc"].ToString() == "B0")
                        {
                            _bad_point_desc = "";
                        }
                        else if (row["bad_point_desc"].ToString() == "B1")
                        {
                            _bad_point_desc = "(1级品)";
                        }

                        else if (row["bad_point_desc"].ToString() == "B2")
                        {
                            _bad_point_desc = "(2级品)";
                        }
                        // A rework row with back_flag "Y" ends the timeline. It is added as a
                        // finished NG step, then each row of the current table is added as a
                        // "Doing" step, and the method returns at once. History rows after it are
                        // never emitted, and its grade suffix goes unused.
                        if (row["back_flag"].ToString() == "Y")
                        {
                            // Convert.ToDateTime throws when create_date is DBNull, so every
                            // history and current row needs a date for the call to succeed.
                            lastDoing = new DefaultDetailResponse
                            {
                                create_date = Convert.ToDateTime(row["create_date"]),
                                workorder = row["workorder"].ToString(),
                                serial_nbr = row["serial_nbr"].ToString(),
                                process = row["process_desc"].ToString(),
                                line = row["wks_desc"].ToString(),
                                doingStatus = "Done",
                                doingName = "NG",
                                doingNameTs = "NG",
                                operDesc = "返工",
                                operUserName = row["workordertime"].ToString(),
                                badCodeDesc = row["hjwks"].ToString() + "   " + row["hjtime"].ToString() + "\n" + "(" + row["processName"].ToString() + ")" + row["remark"].ToString(),
                                final_grade = row["final_grade"].ToString(),
                                EL_grade = row["el_grade"].ToString(),
                                out_grade = row["exterior_grade"].ToString(),
                                productCode = row["product_code"].ToString(),
                            };
                            list.Add(lastDoing);
                            // Current rows use serial_status as operDesc and get an empty
                            // badCodeDesc.
                            foreach (DataRow item in cur.Rows)
                            {
                                list.Add(new DefaultDetailResponse
                                {
                                    create_date = Convert.ToDateTime(item["create_date"]),
                                    workorder = item["workorder"].ToString(),
                                    serial_nbr = item["serial_nbr"].ToString(),
                                    process = item["process_desc"].ToString(),
                                    line = item["wks_desc"].ToString(),
                                    doingStatus = "Doing",
                                    doingName = item["hjwks"].ToString(),
                                    doingNameTs = item["hjwks"].ToString(),
                                    operDesc = item["serial_status"].ToString(),
                                    operUserName = item["workordertime"].ToString(),
                                    badCodeDesc = "",
                                    final_grade = item["final_grade"].ToString(),
                                    EL_grade = item["el_grade"].ToString(),
                                    out_grade = item["exterior_grade"].ToString(),
                                    productCode = item["product_code"].ToString(),
                                });
                            }
                            return Json(0, "请求数据成功", list);

                        }
                        // For admins, a rework row's doingStatus is "HistoryQcno" when remark is
                        // "报废" and "HistoryQdyes" otherwise. badCodeDesc joins hjwks, three
                        // spaces, hjtime, a line break, processName in parentheses and remark, so
                        // "W1", "08:00", "P" and "R" give "W1   08:00\n(P)R".
                        list.Add(new DefaultDetailResponse
                        {
                            create_date = Convert.ToDateTime(row["create_date"]),
                            workorder = row["workorder"].ToString(),
                            serial_nbr = row["serial_nbr"].ToString(),
                            process = row["process_desc"].ToString(),
                            line = row["wks_desc"].ToString(),
                            doingStatus = isAdmin == false ? "umUser" : ("History" + (row["remark"].ToString() == "报废" ? "Qcno" : "Qdyes")),
                            doingName = row["hjwks"].ToString() + _bad_point_desc,
                            doingNameTs = row["hjwks"].ToString(),
                            operDesc = "返工",
                            operUserName = row["workordertime"].ToString(),
                            badCodeDesc = row["hjwks"].ToString() + "   " + row["hjtime"].ToString() + "\n" + "(" + row["processName"].ToString() + ")" + row["remark"].ToString(),
                            final_grade = row["final_grade"].ToString(),
                            EL_grade = row["el_grade"].ToString(),
                            out_grade = row["exterior_grade"].ToString(),
                            productCode = row["product_code"].ToString()
                        });
                    }
                    else
                    {
                        // Failure rows get the same grade suffix as rework rows. Their operDesc
                        // lists defect names taken from dto instead of the fixed rework text.
                        if (row["passorfail"].ToString() == "N")
                        {

                            String _bad_point_desc = "";
                            if (row["bad_point_desc"].ToString() == "B0")
                            {
                                _bad_point_desc = "";
                            }
                            else if (row["bad_point_desc"].ToString() == "B1")
                            {
                                _bad_point_desc = "(1级品)";
                            }

                            else if (row["bad_point_desc"].ToString() == "B2")
                            {
                                _bad_point_desc = "(2级品)";
                            }
                            string bad_feekback_id = row["bad_feekback_id"].ToString();
                            var badCodeList = "";
                            // Every dto entry whose id equals the row's bad_feekback_id
                            // contributes its defect_desc, joined with commas; two entries "Crack"
                            // and "Chip" give "Crack,Chip", and no match leaves operDesc empty.
                            if (dto.Any(s => s.id == bad_feekback_id))
                            {
                                badCodeList = string.Join(",", dto.Where(s => s.id == bad_feekback_id).Select(s => s.defect_desc));
                            }
                            // For admins doingStatus is "History" plus the passorfail text, which
                            // here is always "HistoryN".
                            list.Add(new DefaultDetailResponse
                            {
                                create_date = Convert.ToDateTime(row["create_date"]),
                                workorder = row["workorder"].ToString(),
                                serial_nbr = row["serial_nbr"].ToString(),
                                process = row["process_desc"].ToString(),
                                line = row["wks_desc"].ToString(),
                                doingStatus = isAdmin == false ? "umUser" : ("History" + row["passorfail"].ToString()),
                                doingName = row["hjwks"].ToString() + _bad_point_desc,
                                doingNameTs = row["hjwks"].ToString(),
                                operDesc = badCodeList,
                                operUserName = row["workordertime"].ToString(),
                                badCodeDesc = row["hjwks"].ToString() + "   " + row["hjtime"].ToString() + "\n" + "(" + row["processName"].ToString() + ")" + row["remark"].ToString(),
                                final_grade = row["final_grade"].ToString(),
                                EL_grade = row["el_grade"].ToString(),
                                out_grade = row["exterior_grade"].ToString(),
                                productCode = row["product_code"].ToString(),
                            });
                        }
                        else
                        {

                            // Passing rows ignore isAdmin and bad_point_desc: doingStatus is
                            // "History" plus the passorfail text, such as "HistoryY", with
                            // serial_status as operDesc and no bad-code text.
                            list.Add(new DefaultDetailResponse
                            {
                                create_date = Convert.ToDateTime(row["create_date"]),
                                workorder = row["workorder"].ToString(),
                                serial_nbr = row["serial_nbr"].ToString(),
                                process = row["process_desc"].ToString(),
                                line = row["wks_desc"].ToString(),
                                doingStatus = "History" + row["passorfail"].ToString(),
                                doingName = row["hjwks"].ToString(),
                                doingNameTs = row["hjwks"].ToString(),
                                operDesc = row["serial_status"].ToString(),
                                operUserName = row["workordertime"].ToString(),
                                badCodeDesc = "",
                                final_grade = row["final_grade"].ToString(),
                                EL_grade = row["el_grade"].ToString(),
                                out_grade = row["exterior_grade"].ToString(),
                                productCode = row["product_code"].ToString()
                            });
                        }
                    }
                }
            }

            // Both return paths use the same code and message, so callers tell a rework cut-off
            // from a full walk only by the entries' doingStatus values.
            return Json(0, "请求数据成功", list);
        }

        /// <summary>
        /// Returns the column's text when the row's table has that column and "" otherwise, so
        /// mapping code can name columns a query does not return; a DBNull value also yields ""
        /// through ToString.
        /// </summary>
        private static string ColumnText(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? row[column].ToString() : "";
        }

        /// <summary>
        /// Doubles each single quote so the value stays one quoted literal in SQL text and
        /// DataTable filter expressions, so O'Neil becomes O''Neil; null is treated as an empty
        /// string.
        /// </summary>
        private static string EscapeText(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }

}
