/*
 * Serves MES report endpoints for line positions, a product list and defect-position grids, each
 * passing its query to one shared LinePositionsDal instance and returning the result as JSON. The
 * two defect endpoints share one pipeline. They derive a column count from the product's cell
 * quantity divided by six and pre-fill a six-row grid with zero counts. They then split every
 * comma-separated defect string, turn each token into a row label plus a column number, and tally
 * the hits. Each defect response carries the highest single-cell tally as ArrNum and an error text
 * that is empty on success, and exceptions are reported in that text rather than thrown.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Newtonsoft.Json;
using One;
using Warehouse.DAL.Report;
using Warehouse.Models;
using Warehouse.Models.SearchModel;
using Apewer.AspNetBridge;
using System.Linq;

namespace Warehouse.WebApi
{
    public class LinePositionsController : ApiController
    {
        /// <summary>
        /// Created with each controller instance, and every action in this class queries through
        /// it.
        /// </summary>
        LinePositionsDal DT = new LinePositionsDal();
        [Route("api/LinePositions/LinePositions"), HttpPost]
        public IHttpActionResult QueryInfo(dynamic para)
        {
            // The sale order and work order are read from the posted body by name and passed
            // unchanged to the DAL query.
            var so = (string)para.sale_order;
            var wo = (string)para.workorder;
            var sel = DT.LinePositions(so, wo);
            return Json(sel);
        }

        [Route("api/LinePositions/productList"), HttpGet]
        public IHttpActionResult GetProductList()
        {
            // Takes no input and returns the DAL's product list as JSON.
            var list  = DT.GetProductList();
            return Json(list);
        }

        #region 缺陷图统计表
        [Route("api/LinePositions/DefectPositions"), HttpPost]
        public IHttpActionResult QueryDefectionPosition(global::Warehouse.Models.SearchModel.SearchModel search)
        {
            // Declared outside the try so the catch can return whatever grid had been built before
            // a failure.
            var data = new Dictionary<string, Dictionary<int, int>>();
            try
            {
                var qty = DT.GetProductCellQty(search.ProductCode);
                // The cell quantity must be a positive multiple of six because the grid has six
                // rows. Otherwise an empty grid, ArrNum 0 and an error message are returned before
                // any defect query runs.
                if (qty==0 || qty%6!=0)
                {
                    return Json(new { Data = data, ErrorInfo = "该产品类型对应的电池片数量不合规范", ArrNum = 0 });
                }
                var maxValue = 0;
                var list = DT.GetDefectPosition(search);
                // Columns per row. For example, 60 cells gives col 10, so rows A to F each get
                // columns 1 to 10.
                int col = qty / 6;
                var total = new List<string>();
                // A stored entry may hold several positions separated by commas, and all of them
                // are flattened into one token list.
                list.ForEach(x => { total.AddRange(x.Split(',')); });
                var headList = new List<string>() { "A", "B", "C", "D", "E", "F" };

                // Seeds every row and column with zero so that cells without defects still appear
                // in the output.
                for (int i = 0; i < 6; i++)
                {
                    var key = headList[i];
                    for (int j = 1; j <= col; j++)
                    {
                        if (data.ContainsKey(key))
                        {
                            data[key].Add(j, 0);
                        }
                        else
                        {
                            data.Add(key, new Dictionary<int, int>() { { j, 0 } });
                        }
                    }
                }
                foreach (var s in total)
                {
                    // Tokens containing HEAD in any letter case are skipped.
                    if (s.ToUpper().Contains("HEAD"))
                    {
                        continue;
                    }
                    // Strips '-', '*' and lowercase 'x'. For example, " A-12* " becomes "A12",
                    // giving row "A" and column 12. An empty result is skipped.
                    string val = s.Trim().Replace("-", "").Trim().Replace("*", "").Trim().Replace("x", "");
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        continue;
                    }
                    // The first character is the row label, and the rest must parse as an integer
                    // column or the token is ignored. A one-character token leaves an empty
                    // remainder, which fails to parse.
                    string h = val.Substring(0, 1);

                    int p = 0;
                    string head = "";
                    int pos = 0;
                    if (Int32.TryParse(val.Substring(1), out p))
                    {
                        if (OneProgram.ProfileName == "prinoren" || OneProgram.ProfileName == "valbenex")
                        {
                            head = h;
                            pos = Convert.ToInt32(val.Substring(1));
                        }
                        else {
                            head = h;
                            pos = Convert.ToInt32(val.Substring(1));
                        }
                        // Labels outside the seeded rows and columns beyond col are not rejected;
                        // they create new rows or cells starting at 1. For example, the tokens
                        // "A3,A3,B5" leave A[3]=2, B[5]=1 and ArrNum 2.
                        if (data.ContainsKey(head))
                        {
                            if (data[head].ContainsKey(pos))
                            {
                                int value = 0;
                                if (data[head].TryGetValue(pos, out value))
                                {
                                    value += 1;
                                    data[head][pos] = value;
                                    maxValue = Math.Max(maxValue, value);
                                }
                            }
                            else
                            {
                                data[head].Add(pos, 1);
                                maxValue = Math.Max(maxValue, 1);
                            }
                        }
                        else
                        {
                            var dic = new Dictionary<int, int>() { { pos, 1 } };
                            data.Add(head, dic);
                            maxValue = Math.Max(maxValue, 1);
                        }
                    }
                }

                // ArrNum is the largest tally in any single cell, and it is 0 when no token was
                // counted.
                return Json(new { ArrNum = maxValue, Data = data, ErrorInfo = "" });
            }
            catch (Exception ex)
            {
                // On an exception, the partially filled grid is returned together with the
                // exception message.
                return Json(new { ArrNum = 0, Data = data, ErrorInfo = ex.Message });
            }

        }

        /// <summary>
        /// 缺陷图统计（按缺陷类型展示）
        /// </summary>
        [Route("api/LinePositions/DefectPositionsByDef"), HttpPost]
        public IHttpActionResult DefectPositionsByDef(DefSearchModel2 search)
        {
            // Tallies the same way as QueryDefectionPosition, with three differences. The cell
            // quantity comes from the search model and is not validated, the row labels depend on
            // the profile, and columns past the last one are dropped.
            var data = new Dictionary<string, Dictionary<int, int>>();
            try
            {
                var qty = DT.GetProductCellQty2(search);
                var maxValue = 0;
                var list = DT.GetDefectPosition2(search);
                // With no multiple-of-six check, integer division discards any remainder: 62 gives
                // 10, and 0 gives col 0 with an empty seeded grid.
                int col = qty / 6;
                var total = new List<string>();
                list.ForEach(x => { total.AddRange(x.Split(',')); });
                var headList = new string[] { "A", "B", "C", "D", "E", "F" };
                // For these four profile names the rows are labelled 1 to 6 instead of A to F, so
                // a token must start with a digit to land in a seeded row.
                if (OneProgram.ProfileName == "telratra" || OneProgram.ProfileName == "tordedor" || OneProgram.ProfileName == "英利集团" || OneProgram.ProfileName == "蠡县英利")
                {
                    headList = new string[] { "1", "2", "3", "4", "5", "6" };
                }
                for (int i = 0; i < 6; i++)
                {
                    var key = headList[i];
                    for (int j = 1; j <= col; j++)
                    {
                        if (data.ContainsKey(key))
                        {
                            data[key].Add(j, 0);
                        }
                        else
                        {
                            data.Add(key, new Dictionary<int, int>() { { j, 0 } });
                        }
                    }
                }

                foreach (var s in total)
                {
                    if (s.ToUpper().Contains("HEAD"))
                    {
                        continue;
                    }

                    // Stripping is done in three steps, with the same result as the single chained
                    // expression in QueryDefectionPosition.
                    string val = s.Trim().Replace("-", "");
                    val = val.Trim().Replace("*", "");
                    val = val.Trim().Replace("x", "");
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        continue;
                    }
                    string h = val.Substring(0, 1);

                    int p = 0;
                    string head = "";
                    int pos = 0;
                    if (Int32.TryParse(val.Substring(1), out p))
                    {
                        // Columns greater than col are discarded rather than added, so with col 10
                        // a token "B12" is ignored. Column 0 passes this check and becomes a new
                        // cell.
                        if (p > col)
                        {
                            continue;
                        }

                        if (OneProgram.ProfileName == "prinoren" || OneProgram.ProfileName == "valbenex")
                        {
                            head = h;
                            pos = Convert.ToInt32(val.Substring(1));
                        }
                        else
                        {
                            head = h;
                            pos = Convert.ToInt32(val.Substring(1));
                        }
                        if (data.ContainsKey(head))
                        {
                            if (data[head].ContainsKey(pos))
                            {
                                int value = 0;
                                if (data[head].TryGetValue(pos, out value))
                                {
                                    value += 1;
                                    data[head][pos] = value;
                                    maxValue = Math.Max(maxValue, value);
                                }
                            }
                            else
                            {
                                data[head].Add(pos, 1);
                                maxValue = Math.Max(maxValue, 1);
                            }
                        }
                        else
                        {
                            var dic = new Dictionary<int, int>() { { pos, 1 } };
                            data.Add(head, dic);
                            maxValue = Math.Max(maxValue, 1);
                        }
                    }

                }

                // Col is returned alongside the tallies, giving the column count that was used for
                // seeding and filtering.
                return Json(new { Col = col, ArrNum = maxValue, Data = data, ErrorInfo = "" });
            }
            catch (Exception ex)
            {
                // The failure reply sets Col and ArrNum to zero but keeps any partially filled
                // grid.
                return Json(new { Col = 0, ArrNum = 0, Data = data, ErrorInfo = ex.Message });
            }

        }
        #endregion
    }
}
