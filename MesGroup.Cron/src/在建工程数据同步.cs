/*
 * Copies construction-process entries from an ERP defdoc endpoint into option_source under group
 * code ConstructionProcess, only under the two profile names tested at the start. Page 1 is
 * fetched first to read the page count from its "page" field. Every page from 1 to that count is
 * then fetched again through GerResearchProject. Each item is updated when a stored row has the
 * same Code and PkDefdoc, and inserted otherwise. An empty response throws, and the saved count is
 * logged.
 */
using System;
using System.Linq;
using Apewer;
using One.MesGroup.Option;
using One.MesGroup.Business;

namespace One.MesGroup.Cron
{
	[CronAttribute(10)]
	public class 在建工程数据同步
	{
		public 在建工程数据同步()
		{
			var profile = OneProgram.ProfileName;
			if (profile == "英利集团" || profile == "英利集团测试")
			{
				var data = GerResearchProject(1);
				if (data.IsEmpty())
				{
					throw new Exception("查询失败：没有收到 HTTP 响应。");
				}

				var dataObject = Json.From(data);

				if (dataObject["message"] == "OK")
				{
					int sum = 0;
					// 分页.
					using (Service service = new Service())
					{
						// If the page count is 0, the loop doesn't run and the log reports 0
						// saved.
						int page_total = Convert.ToInt32(dataObject["page"]);
						for (int i = 1; i <= page_total; i++)
						{
							var data2 = GerResearchProject(i);
							if (data2.IsEmpty())
							{
								throw new Exception("查询失败：没有收到 HTTP 响应。");
							}
							var dataItems = Newtonsoft.Json.Linq.JArray.Parse(Json.From(data2)["data"].ToString());

							OptionSource recordMes = new OptionSource();
							foreach (var item in dataItems)
							{
								//将同步的数据转换成数据模型。
								recordMes.Code = Convert.ToString(item["code"]);
								recordMes.Description = Convert.ToString(item["name"]);
								recordMes.OrgCode = Convert.ToString(item["org_code"]);
								recordMes.PkDefdoc = Convert.ToString(item["pk_defdoc"]);
								recordMes.GroupCode = "ConstructionProcess";
								//查询表中是否存在该条数据。
								string sql = $"select * from option_source where group_code = 'ConstructionProcess'";
								// All ConstructionProcess rows are reloaded for each item;
								// matching needs both Code and PkDefdoc, so one code under two
								// defdoc keys stays as two rows.
								var map = service.Dao.Query<OptionSource>(sql).ToList().Find(s => s.Code == recordMes.Code && s.PkDefdoc == recordMes.PkDefdoc);

								if (!map.IsNull())//有数据则更新
								{
									recordMes.Key = map.Key;

									//更新现有数据。
									var error = service.Dao.Update<OptionSource>(recordMes);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "更新数据失败。", error);
										continue;
									}
									else
									{
										sum++;
									}
								}
								else//没有数据则添加
								{
									var error = service.Dao.Insert<OptionSource>(recordMes, true);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "保存数据失败。", error);
										continue;
									}
									else
									{
										sum++;
									}
								}
							}
						}
					}
					Logger.Write(this, $"保存成功 {sum} 项。");
				}
			}
		}


		private static string GerResearchProject(object page)
		{
			// The page number goes into the URL path; Send returns an exception object on failure,
			// which is rethrown, and otherwise the response body is returned as text.
			string url = $"{OneProgram.Settings("ncc-defdoc-url") ?? "http://erp.example:9922/"}bd_defdoc5/{page}/";

			var client = new Apewer.Network.HttpClient() { Url = url, Method = Apewer.Network.HttpMethod.GET, RequestContentType = "application/x-www-form-urlencoded; charset=utf-8", RequestHeaders = new StringPairs(), Timeout = 5000 };

			var ex = client.Send(true);
			if (ex != null) { throw ex; }
			return client.ResponseData.Text();
		}
	}
}
