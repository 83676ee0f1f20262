/*
 * Bridges MES pallet data to the Dormevex ERP for one factory profile. The constructor resolves
 * the factory through Poly.Service, and that factory's MES database later supplies the shift, the
 * user's nickname and the pallet details. These become BatchInfo records, or an ERP user ID of the
 * form "username-nickname", which are handed to a new ErpClient on each call. StockIn reads
 * everything it needs inside one database callback before any ERP request is made, so a missing
 * shift, user or pallet fails before anything is sent. LocationInfo carries the location rows the
 * ERP returns, and LocationGroup is built from them.
 */
using Apewer;
using Apewer.Source;
using One.MesMain;
using System;
using System.Linq;
using Tuple = System.Tuple<System.DateTime, One.MesMain.df_shift_type>;

namespace One.MesGroup.Dormevex
{
    public sealed class ErpService : IDisposable
    {


        private Poly.Factory factory;

        /// <summary>
        /// Disposing releases the Poly.Service owned by this instance, through which every database
        /// access here runs.
        /// </summary>
        public void Dispose() => poly.Dispose();

        readonly Poly.Service poly = new Poly.Service();

        /// <summary>使用核子系统初始化。</summary>
        public ErpService(string profile)
        {
            if (profile.IsEmpty()) throw new ArgumentNullException("profile");
            // A profile that names no factory fails here rather than at the first database call.
            factory = poly.GetFactory(profile);
            if (factory == null) throw new ArgumentException($"厂区【{profile}】不存在。");
        }

        /// <summary>
        /// Example: username "zhang" with nickname "Zhang San" gives "zhang-Zhang San". A missing
        /// user or an empty nickname throws, so no ERP call is made with a bare username.
        /// </summary>
        static string GetUserID(IDbClient mes_main, string username)
        {
            if (mes_main == null) throw new ArgumentNullException("mes_main");
            if (username.IsEmpty()) throw new ArgumentNullException("username");
            string nickname;
            using (var query = mes_main.Query("select nickname from mes_auth.dbo.df_user where username = @username", new { username }))
            {
                nickname = query.Rows > 0 ? query.Text(0, "nickname") : null;
            }
            if (nickname.IsEmpty()) throw new ArgumentException($"用户【{username}】的姓名无效。");
            return $"{username}-{nickname}";
        }

        /// <summary>
        /// Opens the factory's MES database just for this lookup, whereas StockIn reuses the
        /// connection it already holds.
        /// </summary>
        string GetUserID(string username) => poly.UseMesDB(factory, mes_main => GetUserID(mes_main, username));

        public Json StockIn(string username, string locationNo, string[] pallets)
        {
            if (username.IsEmpty()) throw new ArgumentNullException("username");
            if (locationNo.IsEmpty()) throw new ArgumentNullException("locationNo");
            if (pallets.IsEmpty()) throw new ArgumentNullException("pallets");

            var now = DateTime.Now;
            // There is one BatchInfo per pallet number, in input order, and query rows are copied
            // into them by matching LOT_BATCH_NO.
            var batches = pallets.Map(x => new BatchInfo(x));
            string userId = string.Empty, shiftDate = string.Empty, shiftDesc = string.Empty;
            // Pallet numbers are inlined as SQL literals with each single quote doubled, so O'1
            // becomes 'O''1', and a null entry becomes ''. The left join keeps pallets whose work
            // order has no wo_mfg row, leaving erpwork empty.
            var sql = $@"
select p.pallet_nbr, p.pallet_qty, p.material_code, wo.workorder, wo.erpwork, p.product_code, p.power_grade, p.final_grade
from pack_pallets p
left join wo_mfg wo on p.workorder = wo.workorder
where p.pallet_nbr in ({pallets.Map(x => $"'{x?.Replace("'", "''")}'").Join(", ")})
";
            poly.UseMesDB(factory, mes_main =>
            {
                // The shift is chosen for the time captured at the start of StockIn. Its date
                // (Item1) is formatted yyyy/MM/dd, and its descriptions text becomes SHIFT_TYPE on
                // every batch.
                var shift = new Service(mes_main).SelectShift(now);
                if (shift == null) throw new Exception("当前时间不属于任何班次，请在 MES 中配置。");
                {
                    shiftDate = shift?.Item1.ToString("yyyy/MM/dd");
                    shiftDesc = shift?.Item2?.descriptions;
                }
                userId = GetUserID(mes_main, username);
                using (var read = mes_main.Query(sql))
                {
                    for (int i = 0, count = read.Rows; i < count; i++)
                    {
                        var pallet_nbr = read.Text(i, "pallet_nbr");
                        var pallet_qty = read.Int32(i, "pallet_qty");
                        var material_code = "";
                        var workorder = read.Text(i, "workorder");
                        //混包下真实MCODE
                        material_code = read.Text(i, "product_code");
                        var erpwork = read.Text(i, "erpwork");
                        // A row whose pallet number matches no batch throws. Pallets with no row
                        // at all leave their batch unfilled, and the checks after the query catch
                        // them.
                        var batch = batches.Find(x => x.LOT_BATCH_NO == pallet_nbr);
                        if (batch == null) throw new ArgumentException("托盘【" + pallet_nbr + "】匹配失败。");
                        batch.ORDER_NO = erpwork;
                        batch.PART_NO = material_code;
                        batch.LOCATION_NO = locationNo;
                        batch.QUANTITY = pallet_qty;
                        // The grade is the plain concatenation of the two columns, so "A" and "1"
                        // give "A1".
                        batch.WAIV_DEV_REJ_NO = (read.Text(i, "power_grade") + read.Text(i, "final_grade")); // 2018.09.09 补上电流等级。
                    } // for/
                } // using/
            });

            // Validation runs only after the database work, so one bad pallet rejects the whole
            // request before the ERP is called.
            foreach (var batch in batches)
            {
                if (batch.PART_NO.IsEmpty()) throw new Exception($"托盘【{batch.LOT_BATCH_NO}】的物料编码无效。");
                if (batch.ORDER_NO.IsEmpty()) throw new Exception($"托盘【{batch.LOT_BATCH_NO}】的 ERP 工单无效。");
                batch.SHIFT_DATE = shiftDate;
                batch.SHIFT_TYPE = shiftDesc;
            }

            // The ERP receives the "username-nickname" ID computed inside the callback, not the
            // raw username.
            var erp = new ErpClient(userId);
            return erp.IMPORT_SO_RECEIVE_STD(batches);
        }

        public LocationInfo[] ListLocation(string username)
        {
            // Each listing call resolves the ERP user ID through the MES database first, so an
            // unknown user fails before any ERP request is made.
            var erp = new ErpClient(GetUserID(username));
            return erp.QUERY_LOCATION_INFO_STD();
        }

        public LocationGroup[] GroupLocation(LocationInfo[] locations)
        {
            // Only the four warehouse and group fields are kept from each location.
            var groups = locations.Map(x => new LocationGroup
            {
                LOCATION_GROUP = x.LOCATION_GROUP,
                LOCATION_GROUP_DESC = x.LOCATION_GROUP_DESC,
                WAREHOUSE_ID = x.WAREHOUSE_ID,
                WAREHOUSE_DESC = x.WAREHOUSE_DESC,
            });
            // Locations sharing a warehouse and group are merged into the first of them.
            var dict = groups.ToDictionary(x => x.WAREHOUSE_ID + "|" + x.LOCATION_GROUP);
            return dict.Values.ToArray();
        }

        public LocationInfo[] ListLocation(string username, string warehouseId, string locationGroup)
        {
            var erp = new ErpClient(GetUserID(username));
            return erp.QUERY_LOCATION_INFO_STD(warehouseId, locationGroup);
        }

        /// <summary>
        /// Returns the raw JSON reply of QUERY_SO_INFO_STD, sent with an empty inAttr, whereas the
        /// location listings are converted to typed rows.
        /// </summary>
        public Json ListOrder(string username)
        {
            var erp = new ErpClient(GetUserID(username));
            return erp.QUERY_SO_INFO_STD();
        }

    }

    /*
    一般情况下，只需要创建一根库位组，就可以用于所有车间车间。
    可以创建多根库位组作为备用方案，比如 XBC001 和 XBC002 为两根线边仓库位组，车间使用 XBC001，当需要切换库位组时就可以切换到 XBC002。
    无论何时何地，只会有一根库位组是有效的。
    */

    public sealed class LocationGroup
    {
        /// <summary>获取所有者账套，例如“1000”。</summary>
        public string WAREHOUSE_ID { get; set; }
        /// <summary>获取所有者账套的名称，例如“1000-有限公司”。</summary>
        public string WAREHOUSE_DESC { get; set; }
        /// <summary>获取库位组号，例如“XBC001”。</summary>
        public string LOCATION_GROUP { get; set; }
        /// <summary>获取库位组的描述，例如“线边仓5楼生产线用库位”。</summary>
        public string LOCATION_GROUP_DESC { get; set; }
    }


    /// <summary>
    /// Holds one row of the LIST_INFO array returned by QUERY_LOCATION_INFO_STD; GroupLocation
    /// builds its LocationGroup entries from these rows.
    /// </summary>
    public sealed class LocationInfo
    {
        /// <summary>获取所有者账套，例如“1000”。</summary>
        public string CONTRACT { get; set; }
        /// <summary>获取所有者账套，例如“1000”。</summary>
        public string WAREHOUSE_ID { get; set; }
        /// <summary>获取所有者账套的名称，例如“1000-有限公司”。</summary>
        public string WAREHOUSE_DESC { get; set; }
        /// <summary>获取库区，例如“01”。</summary>
        public string BAY_ID { get; set; }
        /// <summary>获取库排，例如“03”。</summary>
        public string TIER_ID { get; set; }
        /// <summary>获取库番，例如“02”。</summary>
        public string ROW_ID { get; set; }
        /// <summary>获取库格，例如“B1-2-4-8”。</summary>
        public string BIN_ID { get; set; }
        /// <summary>获取完整的库位编码，等于 [BAY_ID]-[TIER_ID]-[ROW_ID]-[BIN_ID]，例如“01-03-02-8B1-28”。</summary>
        public string LOCATION_NO { get; set; }
        /// <summary>获取库位的描述信息，例如“01-02-03”。</summary>
        public string LOCATION_DESC { get; set; }
        /// <summary>获取库位组号，例如“XBC001”。</summary>
        public string LOCATION_GROUP { get; set; }
        /// <summary>获取库位组的描述，例如“线边仓5楼生产线用库位”。</summary>
        public string LOCATION_GROUP_DESC { get; set; }
        /// <summary>获取库位属性编码。</summary>
        public string LOCATION_TYPE { get; set; }
        /// <summary>获取库位属性的名称。</summary>
        public string LOCATION_TYPE_DESC { get; set; }
        /// <summary>获取库位序列号。</summary>
        public long LOCATION_SEQUENCE { get; set; }
    }

}
