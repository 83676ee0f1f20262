/*
 * Pulls subcompany records from the OA HRM service and upserts them into the SubCompany table, but
 * only under the two profile names tested at the start. The constructor signs the request with
 * GetMd5Token and POSTs a JSON body with a page size of 2000 to the configured oa-hrm-url plus the
 * endpoint name. When the reply's code is "1", each entry of data.dataList is matched to a stored
 * row by OA id and updated, or inserted when new. Failures are logged and skipped, and the saved
 * count is logged at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Apewer;
using One.MesGroup.Business;

namespace One.MesGroup.Cron
{
	[CronAttribute(60)]
	public class OA分部数据同步
	{
		public OA分部数据同步()
		{
			var profile = OneProgram.ProfileName;

			if (profile == "英利集团" || profile == "英利集团测试")
			{

				var headers = GetMd5Token();
				var data = Json.From(new { pagesize = 2000 }).ToString();//分页写在这。
															//为数据接口创作为body参数。

				//根据当前服务接口IP和端口创建请求。
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create((OneProgram.Settings("oa-hrm-url") ?? "http://oa.example/api/hrm/resful/") + "getHrmsubcompanyWithPage");
				request.Method = "POST";
				// The sign comes from the first dictionary entry and the timestamp from the last,
				// so GetMd5Token must keep adding key before ts.
				request.Headers.Add("key", headers.FirstOrDefault().Value);
				request.Headers.Add("ts", headers.LastOrDefault().Value);
				request.ContentType = "application/json";


				//输入参数写入请求中
				using (StreamWriter writer = new StreamWriter(request.GetRequestStream()))
				{
					writer.Write(data);
					writer.Close();
				}

				//请求服务地址。
				HttpWebResponse response = (HttpWebResponse)request.GetResponse();
				string encoding = response.ContentEncoding;
				if (encoding == null || encoding.Length < 1)
				{
					encoding = "UTF-8"; //默认编码  
				}
				StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.GetEncoding(encoding));
				string result = reader.ReadToEnd();
				
				SubCompany oa = new SubCompany();
				var jj = Newtonsoft.Json.Linq.JObject.Parse(result);
				if (jj["code"].ToString() == "1")
				{
                    // The count only decides whether to open a Service; an empty list ends the run
                    // without any log entry.
                    var sum = Newtonsoft.Json.Linq.JArray.Parse(jj["data"]["dataList"].ToString()).Count;//总数据行数
					if (sum != 0)
					{
						int sum0 = 0;
						using (Service service = new Service())
						{
							var data2 = Newtonsoft.Json.Linq.JArray.Parse(jj["data"]["dataList"].ToString());
							foreach (var itet in data2)
							{
								oa = new SubCompany();
								//将同步的数据转换成数据模型。
								oa.subcompanydesc = Convert.ToString(itet["subcompanydesc"]);
								oa.canceled = Convert.ToString(itet["canceled"]);
								oa.subcompanycode = Convert.ToString(itet["subcompanycode"]);
								oa.supsubcomid = Convert.ToString(itet["supsubcomid"]);
								oa.created = Convert.ToString(itet["created"]);
								oa.modified = Convert.ToString(itet["modified"]);
								oa.id = Convert.ToString(itet["id"]);
								//查询表中是否存在该条数据。
								string sql = $"select * from oa_subcompany";
								// The whole oa_subcompany table is reloaded for every incoming row
								// and searched by OA id in memory; copying the stored Key makes
								// Update target that row.
								var map = service.Dao.Query<SubCompany>(sql).ToList().Find(s => s.id == oa.id);
								if (!map.IsNull())
								{
									oa.Key = map.Key;
									//更新现有数据。
									var error = service.Dao.Update<SubCompany>(oa);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "保存分部数据失败。", error);
										// A failed save is logged and skipped, so sum0 counts only
										// rows that were written.
										continue;
									}
									else
									{
										sum0++;
									}
								}
								else
								{
									//新增数据。
									var error = service.Dao.Insert<SubCompany>(oa, true);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "保存分部数据失败。", error);
										continue;
									}
									else
									{
										sum0++;
									}
								}
							}

						}
						Logger.Write(this, $"保存成功 {sum0} 项。");
					}
				}
				else
				{
					Logger.Write(this, "数据获取失败！");
					return;
				}

			}
		}

		/// <summary>
		/// Md5加密
		/// </summary>
		/// <returns></returns>
		private static Dictionary<string, string> GetMd5Token()
		{
			// For ts 1234 the signed string is the key followed by the digits 1234, and the sign
			// is its MD5 digest as uppercase hex.
			string key = "YOUR_OA_KEY";//OA提供的key
															   // 当前时间（默认UTC） 时间戳 单位:毫秒
			long ts = DateTime.UtcNow.Stamp();
			// 将 key与ts组合为原始串
			string originalString = key + ts;
			// md5加密原始串为目标签名
			string sign = originalString.Bytes().MD5().X2().Upper();
			return new Dictionary<string, string>
			{
				{ "key", sign },{ "ts", ts.ToString() }
			};


		}
	}
}
