/*
 * Computes first-pass yield per area code, one period at a time, and stores the results as
 * OnceARateRecord rows. GetBegin picks the first period from the report database. The constructor
 * then loops until a period starts in the future: Read runs the yield query on the main database
 * and Save upserts the rows into the report database. After each period the loop moves on with
 * Period.Next. The loop checks CronBreaking before reading and again before saving, so a stop
 * request ends the loop between steps.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Source;
using Source = Apewer.Source;

namespace One.MesReport.Cron
{
		/// <summary> cron任务：统计一次通过率 </summary>
		[Cron(60)]
		public class RunOnceARateAllyear
		{
				/// <summary> HEL可接收的电致等级。</summary>
				private string[] ElGrades = new string[] { "A", "Q1" };

				/// <summary> 从上次统计的时间起，逐段统计一次通过率。 </summary>
				public RunOnceARateAllyear()
				{
						// Despite the names, mes holds the report database and report holds the
						// main database. GetBegin and Save receive the report client; Read
						// receives the main one.
						using (var mes = OneSources.MesReport())
						{
								using (var report = OneSources.MesMain())
								{
										// Period.
										var period = GetBegin(mes);
										// Null means nothing has been saved yet and the HEL
										// history is empty, so there is nothing to compute.
										if (period == null)
										{
												return;
										}

										// Lopp.
										while (period.BeginDateTime < DateTime.Now)
										{
												// Break.
												if (Program.CronBreaking)
												{
														break;
												}

												Logger.Write(nameof(RunOnceARateAllyear), period.BeginDateTime.Lucid(), "开始统计。");

												var records = Read(report, period);

												// Break.
												if (Program.CronBreaking)
												{
														// A break here discards the records just read, and
														// nothing of this period is saved. The next run
														// starts again from the latest saved row in
														// GetBegin.
														break;
												}

												// Save.
												Save(mes, records);
												Logger.Write(nameof(RunOnceARateAllyear), period.BeginDateTime.Lucid(), $"保存了 {records.Length} 行记录。");

												// Next period.
												period = period.Next();
										}
								}
						}
				}

				private Period GetBegin(Source.IDbClient report)
				{
						string table = Source.TableAttribute.Parse<OnceARateRecord>().Name;

						// The newest saved row, data or empty placeholder, marks the period to
						// restart from. Restarting at that period, not after it, means the last
						// period is computed again and its rows are updated in Save, because it
						// may still have been in progress when it was saved.
						using (var query = report.Query($"select top 1 _date, _time from {table} where _flag > 0 order by _date desc, _time desc"))
						{
								if (!query.Success)
								{
										throw new SqlException(query);
								}

								if (query.Rows > 0)
								{
										var d = query.Text(0, 0);
										var t = query.Text(0, 1);
										// Parses the date and time text that Read wrote with
										// Lucid, so both sides must keep the same format.
										var dt = ClockUtility.ParseLucid($"{d} {t}").Value;
										return new Period(dt, dt.AddDays(1));
								}

								// 全年一次通过率还未开始统计，统计开始时间为HEL历史记录最早时间。
						}

						// Fallback for the very first run: the earliest visit date in the el table
						// is used to pick the starting period.
						using (var query = report.Query("select min(wks_visit_date) from mes_level2_iface.dbo.el"))
						{
								if (!query.Success)
								{
										throw new SqlException(query);
								}

								// A min() query always returns one row, so on an empty table the
								// row holds null.
								if (query.Rows < 1 || One.OneExtensions.DateTime(query, 0, 0) == null)
								{
										return null;
								}

								var dt = (DateTime)One.OneExtensions.DateTime(query, 0, 0);
								return Period.Workday(dt);
						}
				}


				/// <summary> 计算一次通过率。 </summary>
				private OnceARateRecord[] Read(IDbClient mes, Period period)
				{
						// With ElGrades {"A","Q1"}, grades is 'A','Q1' for the SQL IN list, and
						// elGrades is A,Q1, which is stored with each record.
						var grades = $"'{One.OneExtensions.Join(ElGrades, "','", false)}'";
						// The bounds are inlined as text and used as a half-open range, begin <=
						// date < end, so a row at exactly end belongs to the next period.
						var begin = period.BeginDateTime.Sql();   // 时间范围（起）
						var end = period.EndDateTime.Sql();       // 时间范围（终）
						var elGrades = One.OneExtensions.Join(ElGrades, ",", false);

						// Four per-area counts of distinct serials. aa counts serials with an
						// accepted HEL grade, bb counts all HEL serials, cc counts serials with
						// defects at N40 workstations, and dd counts serials that visited N40. bb,
						// cc and dd are left-joined to aa, so an area appears only if it has at
						// least one accepted HEL serial.
						var sql = $@"
select aa.area_code as areacode, aa.qty as helqualify, bb.qty as heltotal, cc.qty as cydisqualify, dd.qty as cytotal
FROM (
    select area_code,count(g.serial_nbr) as qty
    from (
        SELECT DISTINCT a.serial_nbr,c.area_code
        FROM mes_level2_iface.dbo.el_hist a
        left join assembly_status b on a.serial_nbr = b.serial_nbr
        left join wo_mfg c on b.workorder = c.workorder and c.area_code is not null
        where a.el_grade in ({grades}) and c.area_code is not null and a.process_code = 'HEL'
        and a.wks_visit_date >= '{begin}' and a.wks_visit_date < '{end}'
    ) g GROUP BY area_code
) aa
LEFT JOIN (
    select area_code,count(g.serial_nbr) as qty
    from (
        SELECT DISTINCT a.serial_nbr,c.area_code
        FROM mes_level2_iface.dbo.el_hist a
        left join assembly_status b on a.serial_nbr = b.serial_nbr
        left join wo_mfg c on b.workorder = c.workorder and c.area_code is not null
        where a.process_code = 'HEL'
        and a.wks_visit_date >= '{begin}' and a.wks_visit_date < '{end}'
    ) g
    GROUP BY area_code
) bb on bb.area_code = aa.area_code
left join (
    select area_code,count(g.serial_nbr) as qty
    from (
        SELECT DISTINCT a.serial_nbr,c.area_code
        FROM defects a
        left join assembly_status b on a.serial_nbr = b.serial_nbr
        left join wo_mfg c on b.workorder = c.workorder and c.area_code is not null
        left join config_workstation d on d.wks_id = a.wks_id
        where d.process_code = 'N40'
        and a.create_date >= '{begin}' and a.create_date < '{end}'
    ) g
    GROUP BY area_code
) cc on cc.area_code=aa.area_code
left join (
    SELECT area_code,count(distinct g.serial_nbr) as qty
    from ( 
        select DISTINCT b.area_code,a.serial_nbr
        FROM trace_workstation_visit a
        left join wo_mfg b on a.schedule_nbr = b.workorder
        left join config_workstation c on a.wks_id = c.wks_id
        where b.area_code is not null and c.process_code = 'N40'
        and a.wks_visit_date >= '{begin}' and a.wks_visit_date < '{end}'
    ) g
    GROUP BY area_code
) dd on dd.area_code=aa.area_code
";

						var list = new List<OnceARateRecord>();
						using (var query = mes.Query(sql))
						{
								if (!query.Success)
								{
										throw new SqlException(query);
								}

								var rows = query.Rows;
								for (int i = 0; i < rows; i++)
								{
										var a = query.Text(i, "areacode");                 // 区域代码
										var b = query.Int64(i, "helqualify");              // HEL合格数
										var c = query.Int64(i, "heltotal");                // HEL总数
										var d = query.Int64(i, "cydisqualify");            // N40不合格数(去重)
										var e = query.Int64(i, "cytotal");                 // N40总数(去重)

										// The rate multiplies the N40 pass share by the HEL accept
										// share. For example, e=200, d=10, b=95 and c=100 give
										// f=190*95=18050 and g=200*100=20000. The rate h is then
										// 18050*100/20000 = 90.25.
										var f = (e - d) * b;                            // （总数 - 不良数）* HEL合格数 = 分子
										var g = e * c;                                  // 总数 * HEL总数 = 分母
										// A zero denominator is replaced by 1 to avoid dividing by
										// zero.
										var h = Convert.ToDouble(f) * 100 / (g == 0 ? 1 : g);   // 一次通过率

										// Date holds only the date and Time holds the time with
										// seconds. Together with AreaCode they form the key that
										// Save matches on and that GetBegin parses back.
										list.Add(new OnceARateRecord
										{
												Flag = 1,
												Date = period.BeginDateTime.Lucid(lucidDate: true, lucidTime: false),
												Time = period.BeginDateTime.Lucid(false, true, true, false),
												AreaCode = a,
												ElGrades = elGrades,
												HELqualify = b,
												HELtotal = c,
												CYqualify = e - d,
												CYtotal = e,
												Rate = h
										});
								}
						}

						// 空记录。
						if (list.Count < 1)
						{
								// Flag 3 marks a period with no data. It still moves GetBegin
								// forward and is matched for update in Save.
								list.Add(new OnceARateRecord
								{
										Flag = 3,
										Date = period.BeginDateTime.Lucid(lucidDate: true, lucidTime: false),
										Time = period.BeginDateTime.Lucid(false, true, true, false),
										AreaCode = "",
										ElGrades = elGrades,
								});
						}

						return list.ToArray();
				}

				private void Save(Source.IDbClient report, OnceARateRecord[] records)
				{
						// 缓存表中有效记录的ID、AreaCode、日期、时间，共4个字段
						var keys = new List<Tuple<string, string, string, string>>();
						// Existing flag-1 and flag-3 rows are loaded once before the transaction. Keys
						// inserted in this batch are not in the list, so duplicate area codes in
						// the records would each be inserted.
						using (var query = report.Query("select _key, _areacode, _date, _time from once_arate_record where _flag in (1, 3)"))
						{
								if (!query.Success)
								{
										throw new SqlException(query);
								}

								for (int i = 0; i < query.Rows; i++)
								{
										var key = query.Text(i, 0);
										var areaCode = query.Text(i, 1);
										var date = query.Text(i, 2);
										var time = query.Text(i, 3);

										var tuple = new Tuple<string, string, string, string>(key, areaCode, date, time);
										keys.Add(tuple);
								}
						}

						// Every insert or update runs inside one transaction callback, and the
						// first failure throws a SqlException out of it.
						report.InTransaction(() =>
						{
								foreach (var r in records)
								{
										// Example: when the last period is recomputed, each area
										// record finds its earlier row by area, date and time, and
										// that row is updated. If the period was saved before as a
										// flag-3 placeholder, the first area record takes over the
										// placeholder's key.
										var rs = keys.FindAll(x => x.Item2 == r.AreaCode && x.Item3 == r.Date && x.Item4 == r.Time);
										if (rs.Count < 1)
										{
												// An empty placeholder of the same period is reused once.
												rs = keys.FindAll(x => string.IsNullOrEmpty(x.Item2) && x.Item3 == r.Date && x.Item4 == r.Time);
												if (rs.Count > 0)
												{
														keys.Remove(rs[0]);
												}
										}
										if (rs.IsEmpty())
										{
												var txt = report.Insert(r);
												if (txt.NotEmpty())
												{
														throw new SqlException(txt);
												}
												continue;
										}
										// Setting Key makes Update target the matched existing row
										// instead of adding a new one.
										r.Key = rs[0].Item1;

										var txt2 = report.Update(r);
										if (txt2.NotEmpty())
										{
												throw new SqlException(txt2);
										}
								}
						});
				}
		}
}
