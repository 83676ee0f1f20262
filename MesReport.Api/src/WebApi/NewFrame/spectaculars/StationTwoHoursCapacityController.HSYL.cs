/*
 * Serves a POST endpoint that fetches two-hour capacity rows for one workshop, groups them by area
 * code in first-seen order, and reshapes each group into nine per-operation series of value and
 * time pairs returned as JSON. The rows come from order.TwohoursHSYL, and the response holds one
 * entry per area code, each listing its series in a fixed operation order.
 */
using System;

using One.MesReport;



using System.Collections.Generic;











using System.Linq.Expressions;

using NPOI.XWPF.UserModel;


namespace Warehouse.WebApi.NewFrame.spectaculars
{
    public partial class StationTwoHoursCapacityController:Apewer.AspNetBridge.ApiController
    {
        [Apewer.AspNetBridge.Route("api/StationCapacity/StationTwohoursCapacityHSYL")]
        [Apewer.AspNetBridge.HttpPost]
        public Apewer.AspNetBridge.IHttpActionResult TwohoursHSYL(dynamic para)
{
	string workshop = Convert.ToString(para.workshop);
	List<dynamic> TwohoursHSYL = order.TwohoursHSYL(workshop);
	List<dynamic> area_coder_List = new List<dynamic>();
	List<dynamic> area_coder_dic = new List<dynamic>();
	string current_code;
	// area_coder_List records codes already seen and area_coder_dic holds one group per code; for
	// example, rows with codes A, B, A give group A with two rows, then group B with one.
	for (int i = 0; i < TwohoursHSYL.Count; i++)
	{
		if (area_coder_List.IndexOf(TwohoursHSYL[i].area_code) == -1)
		{
			List<dynamic> area_coder_ZM = new List<dynamic>();
			current_code = TwohoursHSYL[i].area_code;
			area_coder_ZM.Add(TwohoursHSYL[i]);
			// The workshop property carries the area code, not the requested workshop, and each
			// group starts with one row.
			area_coder_dic.Add(new { workshop =  current_code, data =  area_coder_ZM });
			area_coder_List.Add(current_code);
		}
		else
		{
			// A known code is matched by comparing against the group's first row, which always
			// exists since groups are created with a row.
			for (int i_1 = 0; i_1 < area_coder_dic.Count; i_1++)
			{
				if (area_coder_dic[i_1].data[0].area_code == TwohoursHSYL[i].area_code)
				{
					area_coder_dic[i_1].data.Add(TwohoursHSYL[i]);
					break;
				}
			}
		}
	}
	List<dynamic> HSYLObj = new List<dynamic>();
	for (int s = 0; s < area_coder_dic.Count; s++)
	{
		List<object> OP_List = new List<object>();
		List<object> weld_List = new List<object>();
		List<object> layup_List = new List<object>();
		List<object> laminate_List = new List<object>();
		List<object> laminateCheck_List = new List<object>();
		List<object> framing_List = new List<object>();
		List<object> fullCheck_List = new List<object>();
		List<object> iv_List = new List<object>();
		List<object> hel_List = new List<object>();
		List<object> qel_List = new List<object>();
		// Each row adds one point to every series, so all series in a group share the same length
		// and times sequence.
		for (int index = 0; index < area_coder_dic[s].data.Count; index++)
		{
			dynamic item = area_coder_dic[s].data[index];
			weld_List.Add(new { value = item.焊接, times = item.times });
			layup_List.Add(new { value = item.叠层, times = item.times });
			laminate_List.Add(new { value = item.层压, times = item.times });
			laminateCheck_List.Add(new { value = item.层压后检验, times = item.times });
			framing_List.Add(new { value = item.装框, times = item.times });
			qel_List.Add(new { value = item.qel, times = item.times });
			fullCheck_List.Add(new { value = item.全检, times = item.times });
			hel_List.Add(new { value = item.el, times = item.times });
			iv_List.Add(new { value = item.iv, times = item.times });
		}
		// The series are emitted in this order, which differs from the order they were filled
		// above.
		OP_List.Add(new { OP = "焊接", arrayData =  weld_List });
		OP_List.Add(new { OP = "叠层", arrayData =  layup_List });
		OP_List.Add(new { OP = "层压", arrayData =  laminate_List });
		OP_List.Add(new { OP = "层压后检验", arrayData =  laminateCheck_List });
		OP_List.Add(new { OP = "装框", arrayData =  framing_List });
		OP_List.Add(new { OP = "QEL测试", arrayData =  qel_List });
		OP_List.Add(new { OP = "IV测试", arrayData =  iv_List });
		OP_List.Add(new { OP = "HEL测试", arrayData =  hel_List });
		OP_List.Add(new { OP = "全检", arrayData =  fullCheck_List });
		HSYLObj.Add(new { workshop =  area_coder_dic[s].workshop, data =  OP_List });
	}
	// With no rows from the query, the response is an empty JSON array.
	return this.Json(HSYLObj);
}
    }
}
