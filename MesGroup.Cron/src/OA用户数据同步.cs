/*
 * Pulls user accounts from the OA HRM service into _account_user, only under the two profile names
 * tested at the start, and gives each newly inserted user a login proof. The request is
 * incremental: the newest _updated value already stored is sent as updatetime, together with a
 * signed header pair from GetMd5Token. When the reply's code is "1", each entry of data.dataList
 * is mapped to a User and matched by login name. A match is updated; otherwise the user is
 * inserted and followed by a Proof row. Failures are logged and skipped, and the saved count is
 * logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Apewer;
using One.MesGroup.Account;
using One.MesGroup.Business;
using Service = One.MesGroup.Business.Service;

namespace One.MesGroup.Cron
{
	[CronAttribute(60)]
	public class OA用户数据同步
	{
		public OA用户数据同步()
		{
			var profile = OneProgram.ProfileName;

			if (profile == "英利集团" || profile == "英利集团测试")
			{

				var headers = GetMd5Token();

				string updates = "";//最新的更新值。
				using (Service service = new Service())
				{
					string sql = $"select max(_updated) as _updated  from _account_user";
					// An aggregate query returns a single row, so index 0 exists; its value
					// becomes the cursor for the incremental request.
					updates = service.Dao.Query<User>(sql).ToList()[0].Updated;
				}

				var data = Json.From(new { pagesize = 2000000, updatetime = updates }).ToString();//分页和增量更新，根据增量更新，查询返回的数据条数，返回0时，不进行本次请求的更新操作

				//根据当前服务接口IP和端口创建请求。
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create((OneProgram.Settings("oa-hrm-url") ?? "http://oa.example/api/hrm/resful/") + "getHrmUserInfoWithPage");
				request.Method = "POST";
				// FirstOrDefault and LastOrDefault pick key and ts out of the dictionary by
				// position, relying on GetMd5Token adding them in that order.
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

				Account.User user = new Account.User();
				var jj = Newtonsoft.Json.Linq.JObject.Parse(result);
				if (jj["code"].ToString() == "1")
				{
					var sum = Newtonsoft.Json.Linq.JArray.Parse(jj["data"]["dataList"].ToString()).Count;//总数据行数
                    if (sum != 0)
					{
						int sum0 = 0;
						using (Service service = new Service())
						{
							var data2 = Newtonsoft.Json.Linq.JArray.Parse(jj["data"]["dataList"].ToString());
							foreach (var itet in data2)
							{
								user = new Account.User();
								//将同步的数据转换成数据模型。
								user.Created = Convert.ToString(itet["createdate"]);
                                // OA's modified time is stored in _updated, which the next run
                                // reads back through the max query above.
                                user.Updated = Convert.ToString(itet["modified"]);
                                user.Name = Convert.ToString(itet["lastname"]);
								user.subcompanyid1 = Convert.ToString(itet["subcompanyid1"]);
								user.id = Convert.ToString(itet["id"]);
								user.Nick = Convert.ToString(itet["loginid"]);
								user.subcompanyid1 = Convert.ToString(itet["subcompanyid1"]);
								// A missing status converts to an empty string, and int.Parse then
								// throws, ending the whole run.
								user.status = int.Parse(Convert.ToString(itet["status"]));
								user.workcode = Convert.ToString(itet["workcode"]);
								user.department = Convert.ToString(itet["departmentid"]);

								//查询表中是否存在该条数据。
								string sql = "select * from _account_user where _nick = @nick";
								// Users are matched by login name (Nick) rather than by OA id;
								// copying the stored Key makes Update overwrite that row.
								var users = service.Dao.Query<User>(sql, new Dictionary<string, object> { { "@nick", user.Nick } });
								var map = users == null ? null : users.First((User)null);
								if (!map.IsNull())
								{

									user.Key = map.Key;
									//更新现有数据。
									var error = service.Dao.Update<User>(user);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "保存用户数据失败。", error);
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
									var error = service.Dao.Insert<User>(user, true);
									if (!error.IsEmpty())
									{
										Logger.Write(this, "保存用户数据失败。", error);
										continue;
									}
									else
									{
										sum0++;
										//新增账号成功后，新增用户verify表
										Account.Service acc = new Account.Service();

										//查询表中是否存在该条数据。
										string sql2 = "select * from _account_user where _nick = @nick";
										// The user is read back by Nick after the insert to get
										// its new Key, which the Proof row then points to through
										// its User field.
										var users2 = service.Dao.Query<User>(sql2, new Dictionary<string, object> { { "@nick", user.Nick } });
										var map2 = users2 == null ? null : users2.First((User)null);

										//拼接verify数据，（user为用户表主键，name即nick昵称，同样为登录账号，type默认为1，value为密码为123456）
										One.MesGroup.Account.Proof proof = new Account.Proof();
										proof.User = map2.Key;
										proof.Type = 1;
										proof.Expires = 0;
										proof.Name = user.Nick;
										proof.Value = acc.CreateUserPass(user.Nick, "123456");
										service.Dao.Insert<Account.Proof>(proof);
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
			// Builds the same signature as the other OA sync jobs: the uppercase hex MD5 of the
			// key followed by the timestamp digits.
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
