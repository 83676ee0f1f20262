/*
 * Serves a POST endpoint that turns the rows returned by order.TwohoursHJ for the posted workshop
 * into per-area chart series. Rows are first grouped by area_code, in the order each code first
 * appears. Each group is then pivoted into nine named series, and each point in a series pairs one
 * station column's value with that row's times. The result is a list of workshop and data objects,
 * serialized as JSON.
 */
#pragma warning disable CS8669

using System;
using System.Collections.Generic;

using Apewer.AspNetBridge;

using Warehouse.WebApi.NewFrame;

namespace Warehouse.WebApi.NewFrame.spectaculars
{
    /// <summary> 工站过站产能（2H） </summary>
    public partial class StationTwoHoursCapacityController : ApiController
    {
        /// <summary> 工站过站产能（2H） </summary>
        [Route("api/StationCapacity/StationTwohoursCapacity"), HttpPost]
        public IHttpActionResult Twohours(dynamic para)
        {
            string worksho = Convert.ToString(para.workshop);
            List<dynamic> res1 = order.TwohoursHJ(worksho);
            var _res = new List<object>();
            var _areadata = new List<dynamic>();
            for (int i = 0; i < res1.Count; i++)
            {
                // _res records the area codes already seen, so each code opens exactly one group.
                // For rows with codes A, B, A this yields group A with rows 1 and 3, then group B
                // with row 2.
                if (_res.IndexOf(res1[i].area_code) == -1)
                {
                    var _are = new List<object>();
                    var are = (string)res1[i].area_code;

                    _are.Add(res1[i]);
                    _areadata.Add(new { workshop = are, data = _are });
                    _res.Add(are);
                }
                else
                {
                    for (int j = 0; j < _areadata.Count; j++)
                    {
                        // A group always holds at least its first row, added when the group was
                        // created, so that row's area_code identifies the group; break stops at
                        // the single match.
                        if (_areadata[j].data[0].area_code == res1[i].area_code)
                        {
                            _areadata[j].data.Add(res1[i]);
                            break;
                        }
                    }
                }
            }
            var res = new List<object>();
            for (int i = 0; i < _areadata.Count; i++)
            {
                var _list = new List<object>();
                var hj = new List<object>();
                var diecd = new List<object>();
                var cy = new List<object>();
                var postcy = new List<object>();
                var zk = new List<object>();
                var allcheck = new List<object>();
                var iv = new List<object>();
                var hel = new List<object>();
                var qel = new List<object>();
                // Every row in the group adds one point to each of the nine series, so all series
                // have the same length and follow the same order of times.
                for (int k = 0; k < _areadata[i].data.Count; k++)
                {
                    hj.Add(new { value = _areadata[i].data[k].焊接, times = _areadata[i].data[k].times });
                    diecd.Add(new { value = _areadata[i].data[k].叠层, times = _areadata[i].data[k].times });
                    cy.Add(new { value = _areadata[i].data[k].层压, times = _areadata[i].data[k].times });
                    postcy.Add(new { value = _areadata[i].data[k].层压后检验, times = _areadata[i].data[k].times });
                    zk.Add(new { value = _areadata[i].data[k].装框, times = _areadata[i].data[k].times });
                    qel.Add(new { value = _areadata[i].data[k].qel, times = _areadata[i].data[k].times });
                    allcheck.Add(new { value = _areadata[i].data[k].全检, times = _areadata[i].data[k].times });
                    // The HEL series is filled from the row's el column.
                    hel.Add(new { value = _areadata[i].data[k].el, times = _areadata[i].data[k].times });
                    iv.Add(new { value = _areadata[i].data[k].iv, times = _areadata[i].data[k].times });
                }
                // Series are emitted in this fixed order, which differs from the order in which
                // they are filled above.
                _list.Add(new { name = "焊接", data = hj });
                _list.Add(new { name = "叠层", data = diecd });
                _list.Add(new { name = "层压", data = cy });
                _list.Add(new { name = "层压后检验", data = postcy });
                _list.Add(new { name = "装框", data = zk });
                _list.Add(new { name = "QEL测试", data = qel });
                _list.Add(new { name = "IV测试", data = iv });
                _list.Add(new { name = "HEL测试", data = hel });
                _list.Add(new { name = "全检", data = allcheck });
                // The workshop key carries the group's area code.
                res.Add(new { workshop = _areadata[i].workshop, data = _list });
            }
            return Json(res);
        }
    }
}
