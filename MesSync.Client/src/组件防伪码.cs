/*
 * Copies security-code records from the MES log table into the local securitycode table in batches
 * of up to Limit rows. It then runs a second batched pass over the local table through
 * SaveSecurityCode. In the first loop, each pass reads the highest local id and fetches MES log
 * rows above it. Those rows are joined to an assembly grade and filtered to the matched profiles
 * or to rows with no profile, then upserted by serial number. The second loop starts from the id
 * that GetMaxCode gives for the profile and hands each local batch above it to SaveSecurityCode.
 * Both loops stop on an empty batch or when Program.Breaking is set, and the second also stops on
 * a non-empty result string.
 */
using Apewer;
using Apewer.Source;
using One;
using One.MesFactory;
using System;
using System.Collections.Generic;
using System.Linq;

namespace One.MesSync
{
    [Apewer.Cron(60)]
    public class 组件防伪码 : Base
    {
        /// <summary>
        /// Caps both the MES query and the local query, and sizes the result lists.
        /// </summary>
        const int Limit = 1000;

        private Variables _vars;

        /// <summary>
        /// 执行任务。
        /// </summary>
        public 组件防伪码()
        {

            Connect(() =>
            {
                _vars = new Variables(PolyDB);

                // Each pass resumes from the current local max id, so the ids saved by the
                // previous pass raise the starting point. Rows that Fetch skips are never stored,
                // so a later pass can read them again. A write error in Save throws and leaves
                // this loop through the exception.
                while (true)
                {
                    if (Program.Breaking) break;

                    // Example: if the highest local id is 5000, the next Fetch asks MES for up to
                    // 1000 log rows with an id above 5000.
                    long max = Max();
                    SecurityCode[] datas = Fetch(max);

                    // Fetch returns null when the MES query yields no rows, so this check
                    // treats a null array as the end of the backlog.
                    if (datas == null || datas.Count() < 1) break;
                    Logger.Write(this, $"已找到 {datas.Length} 条新数据。");
                    Save(datas);
                }

                // Second phase: each pass takes its start id from GetMaxCode for this profile, or
                // 0 when that returns null. FetchPoly writes the number of local rows it read into
                // num.
                while (true)
                {
                    if (Program.Breaking) return;

                    var max = GetMaxCode(Profile);
                    long maxLogId = 0;
                    if (max != null)
                        maxLogId = max.id;

                    // num starts at Limit. If FetchPoly returns early because of Breaking, num
                    // keeps this value, so the loop goes round once more and returns at the
                    // Breaking check.
                    var num = Limit;
                    var result = FetchPoly(maxLogId, ref num);
                    // A count of 0 means no local rows lie above the start id, which ends the
                    // phase. A non-zero count with an empty result string lets the loop run again.
                    if (num == 0)
                    {
                        Logger.Write(this, $"未获取到最新的数据");
                        break;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(result))
                        {
                            Logger.Write(this, "防伪码同步总部库出错，" + result);
                            break;
                        }
                    }

                }
            });
        }

        /// <summary>
        /// Returns the highest id already stored locally, which Fetch uses as an exclusive lower
        /// bound.
        /// </summary>
        long Max()
        {
            var sql = "select max(id) from securitycode";
            return PolyDB.Cell(sql, true).Int64();
        }

        private SecurityCode[] Fetch(long max)
        {
            // The left joins keep log rows that have no assembly, work order or order match; such
            // rows have a null FactoryProfile and pass the filter. Ascending id order makes the
            // batch's last saved id the next starting point.
            var sql = $@" select top {Limit}   a.*,b.final_grade from wks_SerialSecurityCode_Log a 
                         left join assembly_status b on a.serial_nbr= b.serial_nbr 
                         left join wo_mfg wo on wo.workorder = b.workorder 
                         left join OrderData od on od.SaleOrder = wo.sale_order
                         where a.id>{max} and (od.FactoryProfile in ('{MatchedProfiles.Join("', '")}') or od.FactoryProfile is null) 
                        order by a.id ";
            var results = new List<SecurityCode>(Limit);
            var mesData = MesDB.Query<wks_SerialSecurityCode_Log>(sql);
            // An empty MES result returns null, while a batch whose rows are all skipped below
            // returns an empty array; the caller stops on both.
            if (mesData.Count() < 1) return null;
            foreach (var item in mesData)
            {
                // The serial is trimmed before the emptiness check and before Save uses it as the
                // upsert key, so padded values match stored ones.
                item.serial_nbr = item.serial_nbr?.Trim();
                if (string.IsNullOrEmpty(item.serial_nbr)) continue;
                // Rows with neither a QR code nor a security code carry nothing to store and are
                // skipped.
                if (string.IsNullOrEmpty(item.qrCode) && string.IsNullOrEmpty(item.SecurityCode)) continue;

                SecurityCode result = new SecurityCode();

                result.create_user = item.Operator;
                result.data_createtime_lucid = item.create_date.Lucid(true, true, true, true);
                result.Flag = 1;
                result.nameplate_code = item.nameplateCode;
                result.Profile = Profile;
                result.qr_code = item.qrCode;
                result.security_code = item.SecurityCode;
                result.serial_nbr = item.serial_nbr;
                result.wks_id = item.wks_id;
                // The MES log id becomes the local id, which Max reads back to pick the next
                // batch.
                result.id = item.id;
                result.final_grade = item.final_grade;
                results.Add(result);
            }
            return results.ToArray();
        }

        /// <summary>
        /// Reads up to Limit local rows above max in ascending id order, writes their count into
        /// num and returns the result string of SaveSecurityCode. The caller treats a non-empty
        /// string as an error. On Breaking it returns an empty string without touching num.
        /// </summary>
        private string FetchPoly(long max, ref int num)
        {
            if (Program.Breaking) return "";
            var sql = $"select top {Limit}  * from securitycode " + $" where id > {max} order by id ";

            SecurityCode[] datas = PolyDB.Query<SecurityCode>(sql);

            num = datas.Count();
            if (num == 0) return "";

            var result = SaveSecurityCode(datas);

            Logger.Write(this, $"已保存 {datas.Count()} 项记录。");

            return result;
        }

        /// <summary>
        /// Upserts by serial number. One IN query loads every local row whose serial matches the
        /// batch; each record then updates its match, taking over the Key, or is inserted. Any
        /// write error throws SqlException, and earlier writes stay in place.
        /// </summary>
        private void Save(SecurityCode[] data)
        {
            if (data.IsEmpty())
            {
                return;
            }

            var count = data.Length;
            var queryCodes = new List<string>(Limit);
            for (int i = 0; i < count; i++)
            {
                if (data[i] != null)
                    queryCodes.Add(data[i].serial_nbr);
            }

            if (queryCodes.Count < 0) return;
            // Serials are escaped and quoted into an IN list; for example, serials A1 and B2 give
            // ('A1', 'B2').
            var serialNbrs = "(" + $"'{string.Join("', '", queryCodes.Select(x => x.Escape()))}'" + ")";

            var allCodes = PolyDB.Query<SecurityCode>("select * from securitycode  where serial_nbr in " + serialNbrs).ToList();

            var succesCount = 0;
            for (int i = 0; i < count; i++)
            {
                // Breaking stops the batch midway, and the logged count then covers only the rows
                // written.
                if (Program.Breaking) break;
                var codedata = data[i];
                if (codedata != null)
                {
                    var exCode = allCodes.Find(S => S.serial_nbr == codedata.serial_nbr);

                    if (exCode != null)
                    {
                        codedata.Key = exCode.Key;
                        var error = PolyDB.Update(codedata);
                        if (error.NotEmpty()) throw new SqlException(error);
                    }
                    else
                    {
                        var error = PolyDB.Insert(codedata);
                        if (error.NotEmpty()) throw new SqlException(error);

                        // Adding the inserted record means a later duplicate serial in the same
                        // batch becomes an update rather than a second insert.
                        allCodes.Add(codedata);
                    }

                    succesCount++;
                }
            }
            Logger.Write(this, $"已保存 {succesCount} 项记录。");
        }
    }

    /// <summary>
    /// 基地MES 工作站流传码
    /// </summary>
    public class wks_SerialSecurityCode_Log 
    {
        /// <summary>
        /// ID
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// 组件终检序列码
        /// </summary>
        public string serial_nbr { get; set; }
        /// <summary>
        /// 组件流传码
        /// </summary>
        public string SecurityCode { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime create_date { get; set; }

        /// <summary>
        /// 工作站
        /// </summary>
        public string wks_id { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string Operator { get; set; }

        /// <summary>
        /// 组件平台码
        /// </summary>
        public string qrCode { get; set; }

        /// <summary>
        /// 组件铭牌码
        /// </summary>
        public string nameplateCode { get; set; }

        public string valiType { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// Filled from the assembly_status join in Fetch, not from the log table itself.
        /// </summary>
        public string final_grade { get; set; }
    }

}
