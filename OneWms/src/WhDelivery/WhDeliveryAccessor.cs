using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using Apewer;
using Apewer.Source;
using One.MesGroup.Poly;

namespace One.Wms.WhDelivery
{
    /// <summary>
    /// 发货相关方法
    /// </summary>
    public class WhDeliveryAccessor: WhAccessor
    {
        public WhDeliveryAccessor(IDbClient source, OneLanguage lang)
            : base(source, lang)
        {
        }
        /// <summary>
        /// 查询发货通知单切换特殊要求用通知单编号参数
        /// </summary>
        /// <returns></returns>
        public List<WhDeliveryOptionRes> GetWhDeliveryOptionInfoList()
        {
            var res = new List<WhDeliveryOptionRes>();
            //status=1:审核状态
            var infos = this.Query<WhDeliveryOrder>("select * from wh_delivery_ord where _flag = 1 and status = 1");
            if(infos.Count() < 1)
            {
                return res;
            }
            WhDeliveryOptionRes opres;
            foreach (var item in infos)
            {
                opres = new WhDeliveryOptionRes();
                opres.Key = item.Key;
                opres.OrderNo = item.ord_no;
                res.Add(opres);
            }
            return res;
        }

        /// <summary>
        /// 查询发货通知单-特殊要求-通知单编号-完整返回数据
        /// </summary>
        /// <returns></returns>
        public List<FullWhDelveryOptionRes> GetFullWhDeliveryOptionInfoList()
        {
            var res = new List<FullWhDelveryOptionRes>();
            var infos = this.Query<WhDeliveryOrder>("select * from wh_delivery_ord where status = 1");
            if (infos.Count() < 1)
            {
                return res;
            }
            FullWhDelveryOptionRes opres;
            foreach (var item in infos)
            {
                opres = new FullWhDelveryOptionRes();
                opres.Key = item.Key;
                opres.OrderNo = item.ord_no;
                opres.IsOEM = item.IsOEM=="1" ?"是" :"否";
                opres.SerialNum = item.number;
                opres.DeliveryType = item.delivery_type == 1 ? "国内" : "国外";
                opres.CreateTime = item.CreatedLucid.ToString();
                res.Add(opres);
            }
            return res;
        }
        
        /// <summary>
        /// 查询发货通知单管理列表
        /// </summary>
        /// <returns></returns>
        public List<WhDeliveryInfoRes> GetWhDeliveryInfoList(string orderNo, string profile, string type = "")
        {
            var res = new List<WhDeliveryInfoRes>();

            var orders = this.Query<WhDeliveryOrder>(1).OrderBy(a => a.delivery_time).ToArray();
            if (orderNo.NotEmpty())
            {
                orders = orders.Where(a => a.ord_no.Contains(orderNo)).ToArray();
            }
            if (profile.NotEmpty())
            {
                orders = orders.Where(a => a.Profile == profile).ToArray();
            }
            if (type.NotEmpty())
            {
                orders = orders.Where(a => a.delivery_type == int.Parse(type) && a.status == 1).ToArray();
            }
            else
            {
                orders = orders.Where(a => a.status == 1).ToArray();
            }
            if(orders.Count() < 1)
            {
                return res;
            }
            WhDeliveryInfoRes info;
            foreach (var item in orders)
            {
                var batchDetails = GetBatchDetailByOrdKey(item.Key);
                info = new WhDeliveryInfoRes();
                info.Key = item.Key;
                info.OrderNo = item.ord_no;
                info.Power = item.power;
                info.Current = item.current_grade;
                info.FinalGrade = item.final_grade;
                info.Customer = item.customer;
                info.NeedNumber = item.number;
                info.DeliveryType = ((DeliveryType)item.delivery_type).GetDescription();
                info.DeliveryTime = item.delivery_time_str;
                info.Status = item.status;
                info.StatusDesc = ((DeliveryStatus)item.status).GetDescription();
                info.MergedNumber = batchDetails.Sum(a => a.number);
                info.UnmergeNumber = info.NeedNumber - info.MergedNumber;
                var pallets = GetPalletInfoByKeys(batchDetails.Select(a => a.pallet_key).ToArray());
                info.DeliveredNumber = pallets.Where(a => a.status == 9).Sum(a => a.pallet_qty);
                info.InspectLoadNumber = pallets.Where(a => a.status == 4).Sum(a => a.pallet_qty);
                GetFullBatchInfoByOrderKey(item.Key).ForEach(batch=>{
                    info.BatchInfos.Add(new WhDeliveryBatchInfoRes(){
                        OrderKey = item.Key,
                        OrderNo = item.ord_no,
                        BatchKey = batch.Key,
                        BatchNo = batch.batch_no,
                        Number = GetBatchDetailByBatchKey(batch.Key).Sum(a => a.number),
                        Status = batch.status,
                        StatusStr = ((DeliveryBatchStatus)batch.status).GetDescription()
                    });
                });
                res.Add(info);
            }
            return res.FindAll(x => x.DeliveredNumber < x.NeedNumber);
        }

        /// <summary>
        /// 查询发货通知单-还未发货完﻿成
        /// </summary>
        /// <param name="orderNo">订单编号</param>
        /// <param name="profile">公司简称，不是profile</param>
        /// <returns></returns>
        public List<WhDeliveryInfoRes> GetWhDeliveryLessThanList(string orderNo, string profile)
        {
            var res = new List<WhDeliveryInfoRes>();
            var orders = new List<WhDeliveryOrder>();
            if (orderNo.NotEmpty())
            {
                orders = this.Query<WhDeliveryOrder>("select * from wh_delivery_ord where ord_no = '" + SourceUtility.Escape(orderNo) + "'").ToList();
            }
            else
            {
                orders = this.Query<WhDeliveryOrder>("select * from wh_delivery_ord where status = 1 order by delivery_time").ToList();
            }
            if (profile.NotEmpty())
            {
                orders = orders.FindAll(x => (profile.Contains("_") ? x.Profile : x.Profile.Split("_")[0]) == profile);
            }
            if (orders.Count() < 1)
            {
                return res;
            }
            WhDeliveryInfoRes info;
            //ord_key:订单内码
            var batchDetails = GetBatchDetailByOrdKeys(orders.Select(x => x.Key).ToList());
            foreach (var item in orders)
            {
                List<WhDeliveryBatchDetail> orderitemdetails = batchDetails.Where(x => x.OrdKey == item.Key).ToList();
                info = new WhDeliveryInfoRes();
                info.Key = item.Key;
                info.OrderNo = item.ord_no;
                info.Power = item.power;
                info.Current = item.current_grade;
                info.FinalGrade = item.final_grade;
                info.Customer = item.customer;
                info.NeedNumber = item.number;
                info.DeliveryType = ((DeliveryType)item.delivery_type).GetDescription();
                info.DeliveryTime = item.delivery_time_str;
                info.Status = item.status;
                info.StatusDesc = ((DeliveryStatus)item.status).GetDescription();
                info.MergedNumber = orderitemdetails.Sum(a => a.number);
                info.UnmergeNumber = info.NeedNumber - info.MergedNumber;
                var qtyGroupByStatus = GetPalletQtyGroupByStatus(orderitemdetails.Select(a => a.pallet_key).Distinct().ToArray());
                info.DeliveredNumber = qtyGroupByStatus.ContainsKey(9) ? qtyGroupByStatus[9] : 0;
                info.InspectLoadNumber = qtyGroupByStatus.ContainsKey(4) ? qtyGroupByStatus[4] : 0;

                res.Add(info);
            }
            return res;
        }

        /// <summary>
        /// 删除发货通知单
        /// </summary>
        /// <param name="orderKey"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public int DeleteWhDeliveryOrd(string orderKey, string profile)
        {
            //删除-作废
            string sql = $"UPDATE wh_delivery_ord SET status = 10 WHERE _key = '{SourceUtility.Escape(orderKey)}' AND _profile = '{SourceUtility.Escape(profile)}'";
            
            return this.Execute(sql).Rows;
        }
        /// <summary>
        /// 根据发货单查询发货单
        /// </summary>
        /// <returns></returns>
        public WhDeliveryInfoRes GetDeliveryOrderSingle(string key)
        {
            var item = Get<WhDeliveryOrder>(key);
            if (item == null)
                return null;
            var info = new WhDeliveryInfoRes();

            info.Key = item.Key;
            info.OrderNo = item.ord_no;
            info.Power = item.power;
            info.Current = item.current_grade;
            info.FinalGrade = item.final_grade;
            info.Customer = item.customer;
            info.NeedNumber = item.number;
            info.DeliveryType = ((DeliveryType)item.delivery_type).GetDescription();
            info.DeliveryTime = item.delivery_time_str;
            info.Status = item.status;
            info.StatusDesc = ((DeliveryStatus)item.status).GetDescription();
            info.MergedNumber = GetBatchDetailByOrdKey(item.Key).Sum(a => a.number);
            info.BatchNumberSum = GetBatchInfoByOrderKey(item.Key).Sum(a => a.Number);
            info.UnmergeNumber = info.NeedNumber - info.MergedNumber;
            return info;
        }
        /// <summary>
        /// 查询发货批中是否存在模块
        /// </summary>
        /// <param name="batchKey"></param>
        /// <returns>true->无数据可以删除;false->有数据不可删除</returns>
        public bool CheckDeleteBatch(string batchKey)
        {
            string sql = $"SELECT count(*) from wh_container where batch_key= '{SourceUtility.Escape(batchKey)}' and _flag = 1 ";
            
            using (var query = Query(sql))
            {
                if(query.Rows < 1)
                {
                    return true;
                }
                if(query.Int32(0,0) > 0)
                {
                    return false;
                }
                return true;
            }
        }
        /// <summary>
        /// 根据发货通知单key获取发货通知单详情
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public List<WhDeliveryBatchDetail> GetBatchDetailByOrdKey(string orderKey)
        {
            var res = new List<WhDeliveryBatchDetail>();
            var batchInfos = GetBatchInfoByOrderKey(orderKey);
            if (batchInfos.Count() < 1)
            {
                return res;
            }
            foreach (var item in batchInfos)
            {
                res.AddRange(GetBatchDetailByBatchKey(item.Key));
            }
            return res;
        }
        /// <summary>
        /// 根据发货通知单keys获取发货通知单的批次详情
        /// </summary>
        /// <param name="orderKeys">发货通知单keys</param>
        /// <returns></returns>
        public List<WhDeliveryBatchDetail> GetBatchDetailByOrdKeys(List<string> orderKeys)
        {
            var res = new List<WhDeliveryBatchDetail>();
            var batches = GetBatchInfoByOrderKeys(String.Join("','" ,orderKeys.Select(x => SourceUtility.Escape(x))));
            if (batches.Count < 1)
            {
                return res;
            }
            //批次key
            var batchkeys = batches.Select(x => x.Key).ToList();
            var batchdetails = GetBatchDetailByBatchKeys(String.Join("','" ,batchkeys.Select(x => SourceUtility.Escape(x))));
            res.AddRange(batchdetails);
            return res;
        }
        /// <summary>
        /// 批次详情子表
        /// </summary>
        /// <param name="batchKey"></param>
        /// <returns></returns>
        public List<WhDeliveryBatchDetail> GetBatchDetailByBatchKeys(string batchKey)
        {
            string strsql = $@"SELECT
a.number,
a.pallet_key,
b.ord_key AS OrdKey 
FROM
	wh_delivery_batch_detail a
	LEFT JOIN wh_delivery_batch b ON a.batch_key = b._key
	LEFT JOIN wh_delivery_ord c ON b.ord_key = c._key 
WHERE
	a._flag = 1 
	AND b._flag = 1 
	AND c._flag = 1 
	AND batch_key IN ( '{batchKey}' )";
            return this.Query<WhDeliveryBatchDetail>(strsql).ToList();
        }
        /// <summary>
        /// 批次详情子表
        /// </summary>
        /// <param name="batchKey"></param>
        /// <returns></returns>
        public List<WhDeliveryBatchDetail> GetBatchDetailByBatchKey(string batchKey)
        {
            string strsql = $@"select * from wh_delivery_batch_detail where _flag = 1 and batch_key = '{SourceUtility.Escape(batchKey)}'";
            return this.Query<WhDeliveryBatchDetail>(strsql).ToList();
        }
        /// <summary>
        /// 根据发货通知单key获取批次信息
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public List<WhDeliveryBatch> GetBatchInfoByOrderKey(string orderKey)
        {
            string strsql = $"select * from wh_delivery_batch where ord_key = '{SourceUtility.Escape(orderKey)}' and _flag = 1";
            return this.Query<WhDeliveryBatch>(strsql).ToList();
        }
        /// <summary>
        /// 根据发货通知单key获取批次信息
        /// </summary>
        /// <param name="orderKeys"></param>
        /// <returns></returns>
        public List<WhDeliveryBatch> GetBatchInfoByOrderKeys(string orderKeys)
        {
            string strsql = $"select _key,ord_key from wh_delivery_batch where ord_key in ( '{orderKeys}') and _flag = 1";
            return this.Query<WhDeliveryBatch>(strsql).ToList();
        }
        /// <summary>
        /// 拼柜页面保存批次规则
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public string SaveBatchRuleByOrderKey(string orderKey, string rule)
        {
            string strsql = $"update wh_delivery_batch set [ruleString] ='{SourceUtility.Escape(rule)}'  where _key = '{SourceUtility.Escape(orderKey)}' and _flag = 1";
            return base.Execute(strsql).Message;
        }
        /// <summary>
        /// 根据发货通知单key获取批次信息，并且是柜已拼满状态-2
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public List<WhDeliveryBatch> GetFullBatchInfoByOrderKey(string orderKey)
        {
            string strsql = $"select * from wh_delivery_batch where ord_key = '{SourceUtility.Escape(orderKey)}' and status = 2 and _flag = 1";
            return this.Query<WhDeliveryBatch>(strsql).ToList();
        }
        /// <summary>
        /// 根据通知单号检查是否重复
        /// </summary>
        /// <param name="orderNo"></param>
        /// <returns></returns>
        public bool CheckIsExistByOrderNo(string orderNo)
        {
            string strsql = $"select * from wh_delivery_ord where _flag = 1 and ord_no = '{SourceUtility.Escape(orderNo)}'";
            using (var query = Query(strsql))
            {
                return query.Rows > 0;
            }
        }
        /// <summary>
        /// 检查当前发货通知单是否被删除
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public bool CheckOrderStatus(string orderKey)
        {
            string strsql = $"select * from wh_delivery_ord where _key = '{SourceUtility.Escape(orderKey)}' and status = 9 and _flag = 1";
            using (var query = Query(strsql))
            {
                return query.Rows > 0;
            }
        }
        /// <summary>
        /// 根据发货批次批次号检查是否重复
        /// </summary>
        /// <param name="orderKey"></param>
        /// <param name="batchNo"></param>
        /// <returns></returns>
        public bool CheckIsExistByBatchNo(string orderKey, string batchNo)
        {
            string strsql = $"select * from wh_delivery_batch where ord_key = '{SourceUtility.Escape(orderKey)}' and batch_no = '{SourceUtility.Escape(batchNo)}' and _flag = 1 ";
            using (var query = Query(strsql))
            {
                return query.Rows > 0;
            }
        }
        /// <summary>
        /// 根据托盘号获取托盘信息
        /// </summary>
        /// <param name="palletKey"></param>
        /// <returns></returns>
        public WhPackPallets GetPalletInfoByKey(string palletKey)
        {
            string strsql = $"select * from wh_pack_pallets where _key = '{SourceUtility.Escape(palletKey)}' and _flag = 1";
            return this.Query<WhPackPallets>(strsql).FirstOrDefault();
        }
        /// <summary>
        /// 根据托盘号获取托盘信息
        /// </summary>
        /// <param name="palletKeys"></param>
        /// <returns></returns>
        public WhPackPallets[] GetPalletInfoByKeys(string[] palletKeys)
        {
            string strsql = $"select * from wh_pack_pallets where _key in ('{string.Join("','",palletKeys.Select(x => SourceUtility.Escape(x)))}') and _flag = 1";
            return this.Query<WhPackPallets>(strsql);
        }
        /// <summary>
        /// 获取托盘根据status分组的数量
        /// </summary>
        /// <param name="palletKeys"></param>
        /// <returns></returns>
        public Dictionary<int, long> GetPalletQtyGroupByStatus(string[] palletKeys)
        {
            var res = new Dictionary<int, long>();
            if(palletKeys == null || palletKeys.Length == 0)
            {
                return res;
            }
            var strsql = $@"SELECT status, ISNULL(SUM(pallet_qty), 0)
                FROM wh_pack_pallets
                WHERE _key IN ('{String.Join("','" ,palletKeys.Select(x => SourceUtility.Escape(x)))}') AND _flag = 1 AND status IN (4, 9)
                GROUP BY status";
            using (var query = Query(strsql))
            {
                for (int i = 0; i < query.Rows; i++)
                {
                    res[query.Int32(i,0)] = query.Int64(i, 1);
                }
            }
            return res;
        }
        /// <summary>
        /// 根据通知单信息获取对应的托盘信息
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        public WhPackPallets[] GetPendingPalletByOrder(WhDeliveryOrder order)
        {
            string strsql = $@"select * from wh_pack_pallets where _flag = 1 and status = 2 
                and power_grade >= {order.power} and current_grade = '{SourceUtility.Escape(order.current_grade)}'
                and final_grade = '{SourceUtility.Escape(order.final_grade)}'";
            return this.Query<WhPackPallets>(strsql);
        }
        /// <summary>
        /// wh_delivery_batch表查询待发货托盘
        /// </summary>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public WhPackPallets[] GetPendingPalletByCondition(string whereSql)
        {
            string strsql = $@"select a.* from wh_pack_pallets a left join wh_apply b on a.ApplyKey = b._key where a._flag = 1 and a.status = 2 and b._flag = 1 and b.status = 2
                {whereSql}";
            return this.Query<WhPackPallets>(strsql);
        }
        /// <summary>
        /// wh_back_pallets表查询待发货托盘
        /// </summary>
        /// <param name="whereSql"></param>
        /// <returns></returns>
        public WhPackPallets[] GetPendingPalletByCondition2(string whereSql)
        {
            string strsql = $@"select * from wh_pack_pallets a 
                            left join wh_back_combine_log b  
                            on a._key = b.pallet_key 
                            left join wh_back_container_log c
                            on c.container_key = b.container_key
                            where a._flag = 1 and a.status = 2  
                {whereSql}";
            return this.Query<WhPackPallets>(strsql);
        }

        /// <summary>
        /// wh_back_pallets表查询待发货托盘
        /// </summary>
        /// <param name="backcontainerkey"></param>
        /// <returns></returns>
        public WhPackPallets[] Getbackpallet(string backcontainerkey)
        {
            string strsql = $@"select * from wh_pack_pallets a 
                            left join wh_back_combine_log b  
                            on a._key = b.pallet_key 
                            left join wh_back_container_log c
                            on c.container_key = b.container_key
                            where a._flag = 1 and a.status = 2 and c.container_key = '{SourceUtility.Escape(backcontainerkey)}'";
            return this.Query<WhPackPallets>(strsql);
        }
        /// <summary>
        /// 修改wh_delivery_batch状态
        /// </summary>
        /// <param name="batch"></param>
        /// <returns></returns>
        public string ChangeDeliveryBatchStatus(WhDeliveryBatch batch)
        {
            string strsql = $@" update wh_delivery_batch set status = {batch.status},_updated = {DateTime.Now.Stamp()} where _key = '{SourceUtility.Escape(batch.Key)}'";
            return Execute(strsql).Message;
        }
        /// <summary>
        /// 查询批次明细中模块总数
        /// </summary>
        /// <param name="batchKey"></param>
        /// <returns></returns>
        public long QueryModulesCountOfBatchDetails(string batchKey)
        {
            string strsql = $"select sum(number) from wh_delivery_batch_detail where batch_key = '{SourceUtility.Escape(batchKey)}' and _flag = 1";
            return OneExtensions.Int64(Source.Cell(strsql));
        }
        /// <summary>
        /// 修改托盘状态
        /// </summary>
        /// <param name="palletKeys"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public string ChangePalletStatus(string[] palletKeys, int status)
        {
            string strsql = $@"update wh_pack_pallets set status = {status},_updated = {DateTime.Now.Stamp()} where _Key in ('{string.Join("','", palletKeys.Select(x => SourceUtility.Escape(x)))}');";
            return Execute(strsql).Message;
        }
        /// <summary>
        /// 托盘绑定出库流程
        /// </summary>
        /// <param name="packPallet"></param>
        /// <returns></returns>
        public string InsertStockOutLog(WhPackPallets packPallet, string creator, string creatorId)
        {
            var data = new WhStockOutRecord();
            data.pack_pallet_key = packPallet.Key;
            data.pallet_nbr = packPallet.pallet_nbr;
            data.warehouse_key = packPallet.warehouse_key;
            data.warehouse_name = packPallet.warehouse_name;
            data.location_key = packPallet.location_key;
            data.location_name = packPallet.location_name;
            data.create_id = creatorId;
            data.create_name = creator;
            return this.Insert(data);
        }

        #region 组装箱

        /// <summary>
        /// 获取托盘信息
        /// </summary>
        /// <param name="code">托盘号。</param>
        /// <returns>托盘对象。</returns>
        public WhPackPallets GetPalletByCode(string code)
        {
            code = SourceUtility.Escape(code);
            if (code.IsEmpty()) return null;
            var sql = $"select * from {Table<WhPackPallets>()} where _flag = 1 and status = 3 and pallet_nbr = '{code}'";
            return Query<WhPackPallets>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 设置托盘的拼柜主键。
        /// </summary>
        /// <param name="palletKey">托盘主键。</param>
        /// <param name="combineKey">拼柜主键。</param>
        /// <returns>执行出错时返回详细原因，否则返回空。</returns>
        public string SetPalletCombine(string palletKey, string combineKey)
        {
            var key = palletKey.SafeKey();
            if (key.IsEmpty()) return "托盘主键无效。";
            var combine = combineKey.SafeKey();
            return SetColumn<WhPackPallets>(nameof(WhPackPallets.combine_key), key, combine);
        }

        /// <summary>
        /// 设置托盘状态。
        /// </summary>
        /// <param name="status">状态。</param>
        /// <returns>执行出错时返回详细原因，否则返回空。</returns>
        public string SetPalletStatus(string palletKey, long status)
        {
            var key = palletKey.SafeKey();
            if (key.IsEmpty()) return Lang.First(320352, "托盘主键无效。");
            return SetColumn<WhPackPallets>(nameof(WhPackPallets.status), key, status);
        }

        /// <summary>
        /// 设置托盘的状态。
        /// </summary>
        /// <param name="pallets">托盘列表。</param>
        /// <param name="status">状态。</param>
        public void SetPalletStatus(WhPackPallets[] pallets, long status)
        {
            if (pallets.IsEmpty()) throw new ArgumentNullException(nameof(pallets), $"托盘列表为空。");
            var keys = pallets.Map(x => SourceUtility.Escape(x.Key)).Join("', '");
            var sql = $"update wh_pack_pallets set status = {status}, _updated = {Stamp} where _key in ('{keys}')"; 
            var result = Execute(sql);
            if (!result.Success) throw new SqlException(result);
        }

        /// <summary>
        /// 获取与拼柜集合相关联的托盘集合。
        /// </summary>
        public WhPackPallets[] ListCombinedPallets(WhCombine[] combines)
        {
            if (combines == null) return new WhPackPallets[0];
            var count = combines.Length;
            var containers = new List<string>(count);
            for (var i = 0; i < count; i = i + 1)
            {
                var item = combines[i];
                if (item == null) continue;
                containers.Add(item.Key.SafeKey());
            }
            if (containers.Count < 1) return new WhPackPallets[0];
            var keys = string.Join("','", containers);
            var sql = $"select * from {Table<WhPackPallets>()} where _flag = 1 and combine_key in ('{keys}')";
            return Query<WhPackPallets>(sql);

        }

        #endregion

        /// <summary>
        /// 检查批次中是否已存在该托盘
        /// </summary>
        /// <param name="batchKey"></param>
        /// <param name="palletKey"></param>
        /// <returns>true + 托盘已存在 false+托盘未存在</returns>
        public bool CheckPalletInBatch(string batchKey, string palletKey)
        {
            string strsql = $"SELECT * from wh_delivery_batch_detail WHERE batch_key = '{SourceUtility.Escape(batchKey)}' and pallet_key = '{SourceUtility.Escape(palletKey)}' and _flag = 1";
            return Query<WhDeliveryBatchDetail>(strsql).Count() > 0 ? true : false;
        }

        /// <summary>
        /// 根据条码查询托盘信息
        /// </summary>
        /// <param name="serial_nbr"></param>
        /// <returns></returns>
        public WhPackPallets GetPalletFromSerial(string batchKey, string serial_nbr)
        {
            string strsql = $@"SELECT b.*
                            FROM wh_delivery_batch_detail a
                            left join wh_pack_pallets b on a.pallet_key = b._key
                            left join wh_assembly_status c on b._key = c.pallet_key
                            where a._flag = 1 and b._flag = 1 and c._flag = 1 and b.status = 3
                            and a.batch_key = '{SourceUtility.Escape(batchKey)}' and c.serial_nbr = '{SourceUtility.Escape(serial_nbr)}'";
            return this.Query<WhPackPallets>(strsql).FirstOrDefault();
        }


        /// <summary>
        /// 根据柜内码首缀获取拼柜表详情
        /// </summary>
        /// <returns></returns>
        public List<WhCombine> GetPalletByContainerkey(string containerkey)
        {
            string strsql = $"select * from {Table<WhCombine>()} where _flag = 1 and container_key ='{SourceUtility.Escape(containerkey)}'";
            return Query<WhCombine>(strsql).ToList();
        }

        /// <summary>
        /// 根据托盘内码首缀获取子模块数量
        /// </summary>
        /// <returns></returns>
        public List<WhPackPallets> GetPalletDetailBykey(string key)
        {
            string strsql = $"select pallet_qty from {Table<WhPackPallets>()} where _flag = 1 and _key ='{SourceUtility.Escape(key)}'";
            return Query<WhPackPallets>(strsql).ToList();
        }

        /// <summary>
        /// 根据profile查询工厂信息
        /// </summary>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<Factory> GetFactory(string profile)
        {
            string strsql = $"select * from {Table<Factory>()} where _flag = 1 and _profile = '{SourceUtility.Escape(profile)}'";
            return Query<Factory>(strsql).ToList();
        }

        /// <summary>
        /// 根据内码查询用户信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public One.MesGroup.Account.User GetUser(string key)
        {
            string strsql = $"SELECT * from [_account_user] where _key = '{SourceUtility.Escape(key)}' and _flag =1";
            return Query<One.MesGroup.Account.User>(strsql).FirstOrDefault();
        }
        /// <summary>
        /// 更新柜信息表状态
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string SetContainerStatus(string key, WhContainerStatus status)
        {
            return SetColumn<WhContainer>(nameof(WhContainer.status), key, (long)status);
        }
        /// <summary>
        /// 更新柜状态。
        /// </summary>
        /// <param name="containers">柜列表。</param>
        /// <param name="status">状态。</param>
        public void SetContainerStatus(WhContainer[] containers, WhContainerStatus status)
        {
            if (containers.IsEmpty()) throw new ArgumentNullException(nameof(containers));
            var keys = containers.Map(x => SourceUtility.Escape(x.Key)).Join("', '");
            var sql = $"update wh_container set status = {(long)status}, _updated = {Stamp} where _key in ('{keys}')";
            var result = Execute(sql);
            if (!result.Success) throw new SqlException(result);
        }

        /// <summary>
        /// 更新柜状态
        /// </summary>
        /// <param name="key">柜内码。</param> 
        /// <param name="status">状态。</param> 
        public string SetContainerStatus(string key, int status)
        {
            return SetColumn<WhContainer>(nameof(WhContainer.status), key, status);
        }


        /// <summary>
        /// 设置柜的发运时间戳
        /// </summary>
        public string SetContainerReadyStamp(string key, long readyStamp)
        {
            return SetColumn<WhContainer>(nameof(WhContainer.ready_stamp), key, readyStamp);
        }


        /// <summary>
        /// 设置柜的开票日期
        /// </summary>
        public string SetContainerBillDate(string key, string billDate)
        {
            return SetColumn<WhContainer>(nameof(WhContainer.bill_date), key, billDate);
        }

        /// <summary>
        /// 设置开票编号
        /// </summary>
        public string SetContainerBillCode(string key, string billCode)
        {
            return SetColumn<WhContainer>(nameof(WhContainer.bill_code), key, billCode);
        }

        /// <summary>
        /// 获取批次下柜集合。
        /// </summary>
        /// <param name="batchKey">批次主键。</param> 
        /// <returns>每个柜一个对象。</returns>
        public WhContainer[] ListContainer(string batchKey)
        {
            var key = batchKey.SafeKey();
            if (key.IsEmpty()) return new WhContainer[0];
            var table = Table<WhContainer>();
            var sql = $"select * from {table} where _flag = 1 and batch_key = '{key}' order by _created";

            var containers = Query<WhContainer>(sql).OrderBy(a => a.Status).ToList();
            Dictionary<string, long> dic = GetContainerModuleCount(containers.Select(a => a.Key).ToArray());
            containers.ForEach(a => { if (dic.ContainsKey(a.Key)) a.ModulesCount = dic[a.Key]; });
            return containers.ToArray();
        }

        /// <summary>
        /// 获取柜的模块总数
        /// </summary>
        public Dictionary<string, long> GetContainerModuleCount(string[] containerKeys)
        {

            string sql = @"
                SELECT c.container_key,sum(pp.pallet_qty) as number from wh_combine c
                left join wh_pack_pallets pp on c.pallet_key=pp._key and pp._flag = 1 
                where c.container_key in ('" + string.Join("','", containerKeys.Select(x => SourceUtility.Escape(x))) + @"') and c._flag = 1
                GROUP BY c.container_key";

            using (var query = this.Query(sql))
            {
                Dictionary<string, long> dic = new Dictionary<string, long>();
                for (int i = 0; i < query.Rows; i++)
                {
                    dic.Add(query.Text(i, 0), query.Int64(i, 1));
                }
                return dic;
            }
        }

        /// <summary>
        /// 按条码获取柜信息。
        /// </summary> 
        /// <param name="code">柜号。</param>
        /// <returns>柜对象。</returns>
        public WhContainer GetContainerByCode(string code)
        {
            if (code.IsEmpty()) return null;
            code = SourceUtility.Escape(code);
            var table = Table<WhContainer>();
            var sql = $"select * from {table} where _flag = 1 and code = '{code}'";
            return Query<WhContainer>(sql).FirstOrDefault();
        }
        /// <summary>
        /// 按条码获取柜信息集合。
        /// </summary> 
        /// <param name="codes">柜号列表。</param>
        /// <returns>柜对象集合。</returns>
        public WhContainer[] GetContainerByCode(params string[] codes)
        {
            if (codes.IsEmpty()) return null;
            codes = codes.Map(x => SourceUtility.Escape(x));
            var table = Table<WhContainer>();
            var sql = $"select * from {table} where _flag = 1 and code in ('{codes.Join("','")}')";
            return Query<WhContainer>(sql);
        }


        /// <summary>
        /// 更新批次已绑定托盘数量
        /// </summary>
        /// <returns></returns>
        public string UpdateBatch(string batchkey, Int64 qty)
        {
            var key = batchkey.SafeKey();
            var sql = $"update {Table<WhDeliveryBatch>()} set fpqty = ISNULL(fpqty,0) + {qty}  where _key = '{key}' and _flag = 1";

            return Update(sql);
        }

        /// <summary>
        /// 批次内码获取批次信息
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WhDeliveryBatch GetBatchBykey(string key)
        {
            if (key.IsEmpty()) return null;
            key = SourceUtility.Escape(key);
            var table = Table<WhDeliveryBatch>();
            var sql = $"select * from {table} where _flag = 1 and _key = '{key}'";
            return Query<WhDeliveryBatch>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 根据发货通知单内码查询
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WhDeliveryOrder GetDeliverOrderBykey(string key)
        {
            if (key.IsEmpty()) return null;
            key = SourceUtility.Escape(key);
            var table = Table<WhDeliveryOrder>();
            var sql = $"select * from {table} where _flag = 1 and _key = '{key}'";
            return Query<WhDeliveryOrder>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 根据发货运输附属表内码查询
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public WhTransport GetTransportBykey(string key)
        {
            if (key.IsEmpty()) return null;
            key = SourceUtility.Escape(key);
            var table = Table<WhTransport>();
            var sql = $"select * from {table} where _flag = 1 and container_key = '{key}'";
            return Query<WhTransport>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 判断发货批次是否满柜
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public bool IsOrderAllBatchesFull(string orderKey)
        {
            if (orderKey.IsEmpty()) return false;
            var key = SourceUtility.Escape(orderKey);
            var table = Table<WhDeliveryBatch>();
            //2 已拼满
            var sql = $"select count(*) from {table} where ord_key = '{key}' and _flag = 1 and status != 2";

            return OneExtensions.Int64(Source.Cell(sql)) == 0l;
        }


        /// <summary>
        /// 判断通知单下的柜是否都发货
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public bool IsOrderAllContainersDelivered(string orderKey)
        {
            if (orderKey.IsEmpty()) return false;
            var key = SourceUtility.Escape(orderKey);
            var table1 = Table<WhContainer>();
            var table2 = Table<WhDeliveryBatch>();

            //3 已发运
            var sql = $"select count(*) from {table1} a join {table2} b on b._key = a.batch_key and b._flag = 1 where b.ord_key = '{key}' and a._flag = 1 and a.status != 3";

            return OneExtensions.Int64(Source.Cell(sql)) == 0l;
        }
        /// <summary>
        /// 检测发货通知单是否可以发货完成
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public bool IsOrderFinishDelivered(string orderKey)
        {
            if (orderKey.IsEmpty()) return false;
            var key = SourceUtility.Escape(orderKey);
            var table1 = Table<WhDeliveryBatch>();
            var sql1 = $"select sum(number) from {table1} where ord_key = '{key}' and _flag = 1";
            var quantity1 = OneExtensions.Int64(Source.Cell(sql1));

            var table2 = Table<WhContainer>();
            var table3 = Table<WhCombine>();
            var table4 = Table<WhPackPallets>();

            //3 已发运
            var sql2 = $@"select sum(d.pallet_qty) from {table1} a
                        left join {table2} b on a._key = b.batch_key
                        left join {table3} c on c.container_key = b._key
                        left join {table4} d on c.pallet_key = d._key
                        where a.ord_key = '{key}'
                        and a._flag = 1 and b._flag = 1 and c._flag = 1 and d._flag = 1 and b.status = 3";
            var quantity2 = OneExtensions.Int64(Source.Cell(sql2));
            return quantity1 == quantity2;
        }

        /// <param name="orderKey"></param>
        /// <param name="status">状态</param>
        public string SetDeliveryOrderStatus(string orderKey, long status)
        {
            return SetColumn<WhDeliveryOrder>(nameof(WhDeliveryOrder.status), orderKey, status);
        }

        /// <summary>
        /// 获取柜的码尾数
        /// </summary>
        /// <returns></returns>
        public long MaxContainerCodeSN(string prefix)
        {
            var pre = SourceUtility.Escape(prefix);
            var table = Table<WhContainer>();
            var sql = $"select max(code_sn) from {table} where code_prefix = '{pre}'";
            return OneExtensions.Int64(Source.Cell(sql));
        }

        /// <summary>
        /// 获取柜中的所有拼柜记录。
        /// </summary>
        /// <param name="containerKey">柜的主键。</param>
        /// <param name="onlyCombined">是否仅查询已拼柜的记录（排除异常记录）。</param>
        /// <returns>每条记录一个对象。</returns>
        public WhCombine[] ListCombine(string containerKey, bool onlyCombined = true)
        {
            var key = containerKey.SafeKey();
            if (key != containerKey || key.IsEmpty()) return new WhCombine[0];
            var flag = onlyCombined ? " and _flag = 1 " : " and (_flag = 1 or _flag = 2) ";
            var sql = $"select * from {Table<WhCombine>()} where container_key = '{key}' {flag} order by _flag, _created desc ";
            return Query<WhCombine>(sql);

        }

        /// <summary>
        /// 批次详情页柜模块信息。
        /// </summary>
        /// <param name="containerKey">柜的主键。</param>
        public List<ContainerMessage> ListConMessage(string containerKey)
        {
            var key = containerKey.SafeKey();
            if (key != containerKey || key.IsEmpty()) return null;
            var sql = $@"select a.code as container,g.sender_name,g._created as created,
                         g.auto_plate,g.driver_name,
                         g.driver_phone,a.creator_key,a._profile
                         from wh_container a
                         left join wh_transport g
                         on g.container_key = a._key
                         where a._key = '{containerKey}'";
            using(var query = Query(sql))
            {
                return query.Fill<ContainerMessage>().ToList();
            }
        }

        /// <summary>
        /// 批次详情页柜基本信息。
        /// </summary>
        /// <param name="containerKey">柜的主键。</param>
        public List<ContainerMessageLP> ListConMessageLP(string containerKey)
        {
            var key = containerKey.SafeKey();
            if (key != containerKey || key.IsEmpty()) return null;
            var sql = $@"select a.code as container,a._created as created,a._profile,b.workorder
                        ,(select max(_created) from wh_combine where _flag = 1 and container_key = '{containerKey}') endted
                        from wh_container a
                        left join wh_delivery_batch b on a.batch_key = b._key
                        where a._flag = 1 and b._flag = 1 and a._key = '{containerKey}'";
            using (var query = Query(sql))
            {
                return query.Fill<ContainerMessageLP>().ToList();
            }
        }

        /// <summary>
        /// 批次详情页柜托盘信息。
        /// </summary>
        /// <param name="containerKey">柜的主键。</param>
        public List<PalletInfo> ListPalletInfoLP(string containerKey)
        {
            var key = containerKey.SafeKey();
            if (key != containerKey || key.IsEmpty()) return null;
            var sql = $@"select b.pallet_nbr,b.pallet_qty,b.power_grade,b.crys_type_desc
                        from wh_combine a
                        left join wh_pack_pallets b on a.pallet_key = b._key
                        where a._flag = 1 and b._flag = 1 and a.container_key = '{containerKey}' order by a._created";
            using (var query = Query(sql))
            {
                return query.Fill<PalletInfo>().ToList();
            }
        }

        /// <summary>
        /// 批次详情页柜模块装柜信息。
        /// </summary>
        /// <param name="containerKey">柜的主键。</param>
        public List<ContainerDetailMessage> ListDetailConMessage(string containerKey)
        {
            var key = containerKey.SafeKey();
            if (key != containerKey || key.IsEmpty()) return null;
            var sql = $@"select a.code as container,f.delivery_type,f.ord_no,b.customer,b.bill_no,case when b.power = 0 then e.power_grade else b.power end power,b.contract_no,b.material_code materialCode,
                                      --ass.materialCode,
                                      b.discrip_tionOf_goods as materialDesc
                                      --,COUNT(ass.materialCode) as qty
                                      ,count(ass.serial_nbr) as qty
                                      ,case when f.delivery_type = '1' then '国内' 
									   when f.delivery_type = '2'then '国外' end delivery_desc
                                      from wh_container a
                                      left join wh_delivery_batch b
                                      on a.batch_key = b._key
                                      left join wh_combine d
                                      on d.container_key = a._key
                                      left join wh_pack_pallets e
                                      on e._key = d.pallet_key
                                      left join wh_assembly_status ass
                                      on ass.pallet_key = e._key
                                      left join wh_delivery_ord f
                                      on f._key = b.ord_key
                                      where a._key = '{containerKey}'
                                      group by a.code,f.delivery_type,f.ord_no,b.customer,b.bill_no,b.contract_no,b.material_code,
                                      b.discrip_tionOf_goods,b.power,e.power_grade";
            using (var query = Query(sql))
            {
                return query.Fill<ContainerDetailMessage>().ToList();
            }
        }

        /// <summary>
        /// 拒发货表清单。
        /// </summary>
        public List<WhBackContainerLog> ListBackContainer()
        {
            var sql = $@"select * from wh_back_container_log where _flag = 1 and status = 1";
            using (var query = Query(sql))
            {
                var r = query.Fill<WhBackContainerLog>();
                return r.ToList();
            }

        }

        /// <summary>
        /// 获取托盘的绑柜记录
        /// </summary>
        /// <param name="palletKey">托盘主键。</param>
        /// <returns>每条记录一个对象。</returns>
        public WhCombine[] QueryCombine(string palletKey)
        {
            var key = palletKey.SafeKey();
            if (key.IsEmpty()) return new WhCombine[0];
            var sql = $"select * from {Table<WhCombine>()} where _flag = 1 and pallet_key = '{key}' order by _created desc";
            return Query<WhCombine>(sql);
        }

        /// <summary>
        /// 删除拼柜信息。
        /// </summary>
        /// <param name="key">记录主键。</param>
        /// <param name="userKey">操作人主键。</param>
        /// <param name="flag">记录标记值。</param>
        public string DeleteCombine(string key, string userKey, long flag = 2l)
        {
            var id = key.SafeKey();
            var uid = userKey.SafeKey();
            var sql = $"update {Table<WhCombine>()} set _updated = {Stamp}, _flag = {flag}, deleter_key = '{uid}' where _key = '{id}' and _flag = 1";
            return Update(sql);
        }

        /// <summary>
        /// 查询重复的绑柜记录（platform 同一个托盘重复绑定了一个柜）
        /// </summary>
        /// <param name="flag">查询范围参数，指定 flag 的值查询特定标记的记录，指定 0 查询所有。</param>
        /// <returns>每项记录一个对象。</returns>
        public DuplicatedCombine[] QueryDuplicatedCombine(long flag = 1l)
        {
            var condtion = flag == 0l ? "" : $"where _flag = {flag}";
            var sql = $"select container_key, pallet_key, count(*) as [count] from wh_combine {condtion} group by container_key, pallet_key having count(*) > 1";
            return Query<DuplicatedCombine>(sql);
        }

        /// <summary>
        /// 查询重复的绑柜完整记录
        /// </summary>
        /// <param name="containerKey">柜主键。</param>
        /// <param name="palletKey">托盘主键。</param>
        /// <param name="flag">查询范围参数，指定 flag 的值查询特定标记的记录，指定 0 查询所有。</param>
        /// <returns>每条记录一个对象。</returns>
        public WhCombine[] QueryDuplicatedCombine(string containerKey, string palletKey, long flag = 1l)
        {
            var condtion = flag == 0l ? "" : $"and _flag = {flag}";
            var sql = "select * from wh_combine where container_key = @containerKey and pallet_key = @palletKey " + condtion + " order by _created";
            return Query<WhCombine>(sql, new { containerKey = containerKey, palletKey = palletKey });
        }

        /// <summary>
        /// 查询柜的运输主记录。
        /// </summary>
        /// <param name="containers">柜。</param>
        /// <returns>运输主记录。</returns>
        public WhTransport[] ListTransport(WhContainer[] containers)
        {
            var keys = containers.Map(x => SourceUtility.Escape(x.Key)).ToArray();
            var sql =
$@"
select t.*
from {Table<WhContainer>()} c
left join {Table<WhTransport>()} t on c.transport_key = t._key
where c._flag = 1 and t._flag = 1
and c._key in ('{keys.Join("','")}')
";
            return Query<WhTransport>(sql);
        }



        /// <summary>
        /// 统计每个柜已绑定的模块数量
        /// </summary>
        /// <param name="keys">待统计的柜主键，不设置则统计所有柜。</param>
        /// <returns>统计结果，内容为 <柜主键，模块数量> 的键值对。</returns>
        public Dictionary<string, long> CountModulesByContainer(string[] keys = null)
        {
            var limitString = keys.IsEmpty() ? "" : $" and c._key in ('{keys.Map(x => SourceUtility.Escape(x)).Join("','")}')";
            var sql =
$@"select c._key, sum(p.pallet_qty)
                from wh_container c
                left join wh_combine m on c._key = m.container_key
                left join wh_pack_pallets p on m.pallet_key = p._key
                where c._flag = 1 and m._flag = 1 and p._flag = 1
                {limitString}
                group by c._key";
            return Source.Dictionary<string, long>(sql, key => key as string, value => value.Int64());
        }

        /// <summary>
        /// 查询柜中所有托盘的入库库房列表
        /// </summary>
        /// <param name="keys">待统计的柜主键，不设置则统计所有柜。</param>
        /// <returns>统计结果，内容为 <柜主键，库房名称列表> 的键值对。</returns>
        public Dictionary<string, string> StockNameByContainer(string[] keys = null)
        {
            var limitString = keys.IsEmpty() ? "" : $" and c._key in ('{keys.Map(x => SourceUtility.Escape(x)).Join("','")}')";
            var sql =
$@"select c._key,a.name
                    into #stockName
                    from wh_container c
                    left join wh_combine m on c._key = m.container_key
                    left join wh_pack_pallets p on m.pallet_key = p._key
                    left join rm_stock a on p.warehouse_key = a._key
                    where c._flag = 1 and m._flag = 1 and p._flag = 1 and a._flag = 1 {limitString}
                    group by c._key,a.name;

                    select a._key,stuff((SELECT ',' + name FROM #stockName WHERE _key = a._key FOR XML path('')), 1, 1, '') from #stockName a group by a._key;

                    drop table #stockName;";
            return Source.Dictionary<string, string>(sql, key => key as string, value => value.ToString());
        }

        /// <summary>
        /// 查询柜中所有托盘的目标档列表
        /// </summary>
        /// <param name="keys">待统计的柜主键，不设置则统计所有柜。</param>
        /// <returns>统计结果，内容为 <柜主键，目标档列表> 的键值对。</returns>
        public Dictionary<string, string> FinalGradeByContainer(string[] keys = null)
        {
            var limitString = keys.IsEmpty() ? "" : $" and c._key in ('{keys.Map(x => SourceUtility.Escape(x)).Join("','")}')";
            var sql =
$@"select c._key,a.final_grade
                into #finalGrade
                from wh_container c
                left join wh_combine m on c._key = m.container_key
                left join wh_assembly_status a on m.pallet_key = a.pallet_key
                where c._flag = 1 and m._flag = 1 and a._flag = 1 {limitString}
                group by c._key,a.final_grade;

                select a._key,stuff((SELECT ',' + final_grade FROM #finalGrade WHERE _key = a._key FOR XML path('')), 1, 1, '') from #finalGrade a group by a._key;

                drop table #finalGrade;";
            return Source.Dictionary<string, string>(sql, key => key as string, value => value.ToString());
        }


        /// <summary>
        /// 获取指定头环节的附件集合
        /// </summary>
        /// <param name="headType">附件的头环节类型。</param>
        /// <param name="headKey">附件的头环节主键。</param>
        /// <returns>每个附件一个对象。</returns>
        public WhAttachment[] ListAttachment(string headType, string headKey)
        {
            var type = headType.SafeKey();
            var key = headKey.SafeKey();
            var table = Table<WhAttachment>();
            var sql = $"select * from {table} where head_type = '{type}' and head_key = '{key}' and _flag = 1 order by _created";
            return Query<WhAttachment>(sql);
        }

        /// <summary>
        /// 获取订单已绑定的模组数量
        /// </summary>
        /// <param name="orderKey"></param>
        /// <returns></returns>
        public Int64 GetDeliveriedNumber(string orderKey)
        {
            //查询与订单相关联的托盘（5 个对象父子关联）。
            var sql = @"SELECT d.* from wh_delivery_ord do
					left join wh_delivery_batch db on do._key=db.ord_key and db._flag = 1
					left join wh_container c on c.batch_key = db._key and c._flag = 1
					left join wh_combine d on c._key = d.container_key and d._flag = 1
					where do._key = '" + SourceUtility.Escape(orderKey) + "' and do._flag = 1";

            IEnumerable<string> palletKeys = this.Query<WhCombine>(sql).Select(a => a.PalletKey);

            //存在绑定的托盘号，没有绑定模组号
            sql = "SELECT count(FullNumber) from wh_pack_pallets where _key in ('" + string.Join("','", palletKeys.Select(x => SourceUtility.Escape(x))) + "')";

            using (IQuery query = this.Query(sql))
            {
                if (query.Rows < 1)
                {
                    return 0;
                }
                return OneExtensions.Int64(query);
            }
        }

        /// <summary>
        /// 退柜接口
        /// </summary>
        /// <param name="container_key"></param>
        /// <returns></returns>
        public string BackContainer(string container_key)
        {
            var sql1 = " select * from wh_combine a left join wh_pack_pallets b on a._key = b.combine_key where a.container_key = '" + SourceUtility.Escape(container_key) + "' and a._flag = '1'";
            WhCombine combinedata = Query<WhCombine>(sql1).FirstOrDefault();
            if (combinedata.IsNull())
            {
                return "该柜号未绑定任何托盘";
            }
            var sql2 = "select * from wh_container where _key = '" + SourceUtility.Escape(container_key) + "'  and _flag = '1' ";
            WhContainer container = Query<WhContainer>(sql2).FirstOrDefault();
            if (container.IsNull())
                return "柜号不存在或已删除";


            var sql = "select * from wh_pack_pallets where combine_key = '" + SourceUtility.Escape(combinedata.Key) + "' and _flag = '1'";
           
            List<WhPackPallets> pallet = this.Query<WhPackPallets>(sql).ToList();
            if (pallet.Count == 0)
            {
                return "绑定托盘号不存在";
            }
            #region"wh_back_combine_log"
            WhBackCombineLog backdata = new WhBackCombineLog();
            backdata.container_key = container_key;
            backdata.container = container.Code;
            #endregion
            #region"wh_back_container_log"
            WhBackContainerLog backdata2 = new WhBackContainerLog();
            backdata2.container = container.Code;
            backdata2.container_key = container_key;
            backdata2.status = 1;
            #endregion
            return InTransaction(() =>
            {
                string ret = "";
                //wh_container删除该柜
                if (this.Delete<WhContainer>(container.Key).NotEmpty())
                {
                    ret = "柜号删除失败";
                }
                if (ret.NotEmpty())
                {
                    return ret;
                }
                //删除wh_combine拼柜的绑定记录
                if (this.Delete<WhCombine>(combinedata.Key).NotEmpty())
                {
                    ret = "柜号托盘绑定关系删除失败";
                }
                if (ret.NotEmpty())
                {
                    return ret;
                }
                foreach (var item in pallet)
                {
                    //修改wh_pack_pallets托盘状态
                    item.status = 2;
                    item.combine_key = "";
                    if (this.Update(item).NotEmpty())
                    {
                        ret = "托盘号状态更新失败";
                    }
                    if (ret.NotEmpty())
                    {
                        return ret;
                    }
                    #region "添加"wh_back_combine_log""
                    backdata.pallet = item.pallet_nbr;
                    backdata.pallet_key = item.Key;
                    if (this.Insert(backdata).NotEmpty())
                    {
                        ret = "柜号退货绑定信息插入失败";
                    }
                    if (ret.NotEmpty())
                    {
                        return ret;
                    }
                    #endregion
                }
                #region "添加"wh_back_container_log""
                if (this.Insert(backdata2).NotEmpty())
                {
                    ret = "柜号退货信息插入失败";
                }
                if (ret.NotEmpty())
                {
                    return ret;
                }
                #endregion
                return null;
            });
        }

        /// <summary>
        /// 查询发货通知单列表
        /// </summary>
        /// <returns></returns>
        public List<WhOADeliveryInfo> GetWhOADeliveryInfoList(string orderNo, string profile, string type = "")
        {
            var res = new List<WhOADeliveryInfo>();
            //然后根据profile公司区分
            var orders = this.Query<whOADeliveryOrd>(1).Where(x => (profile.Contains("_") ? x.Profile : x.Profile.Split("_")[0]) == profile && x.Flag == 1).OrderBy(a => a.Created).ToArray();
            if (orderNo.NotEmpty())
            {
                orders = orders.Where(a => a.OrdNo.Contains(orderNo)).ToArray();
            }
            if (type.NotEmpty())
            {
                orders = orders.Where(a => a.DeliveryType == int.Parse(type)).ToArray();
            }
            else
            {
                orders = orders.Where(a => a.Flag == 1).ToArray();
            }
            if (orders.Count() < 1)
            {
                return res;
            }
            WhOADeliveryInfo info;
            var batchDetails = new List<WhOADeliveryOrdDetail>();
            if (profile.Contains("_"))
            {
                batchDetails = this.Query<WhOADeliveryOrdDetail>("select * from wh_oa_delivery_ord_detail where _flag = 1 and (number - deliver_num) > 0 and rm_profile = '" + SourceUtility.Escape(profile) + "'").ToList();
            }
            else
            {
                batchDetails = this.Query<WhOADeliveryOrdDetail>("select * from wh_oa_delivery_ord_detail where _flag = 1 and (number - deliver_num) > 0 and CHARINDEX('" + SourceUtility.Escape(profile) + "',rm_profile) > 0").ToList();
            }
            foreach (var item in orders)
            {
                info = new WhOADeliveryInfo();
                info.Key = item.Key;
                info.OrdNo = item.OrdNo;
                info.Created = item.Created;
                info.profile = item.Profile;
                info.BatchInfos = batchDetails.FindAll(x => x.OrdNoKey == item.Key).OrderBy(a => a.Created).ToList();
                if(info.BatchInfos.Count() > 0)
                    res.Add(info);
            }
            return res;
        }

        /// <summary>
        /// 根据批次号批次号检查是否重复
        /// </summary>
        /// <param name="BatchNo"></param>
        /// <param name="orderkey"></param>
        /// <returns></returns>
        public WhDeliveryBatch GetBatchInfoByBatchNo(string BatchNo, string orderkey)
        {
            string strsql = $"select * from wh_delivery_batch where batch_no = '{SourceUtility.Escape(BatchNo)}' and _flag = 1 and status = 1 and ord_key = '{SourceUtility.Escape(orderkey)}'";
            return this.Query<WhDeliveryBatch>(strsql).FirstOrDefault();
        }

        /// <summary>
        /// 根据托盘号获取托盘信息2
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public WhPackPallets GetPalletByCode2(string code)
        {
            code = SourceUtility.Escape(code);
            if (code.IsEmpty()) return null;
            var sql = $"select * from {Table<WhPackPallets>()} where _flag = 1  and pallet_nbr = '{code}' order by _created desc";
            return Query<WhPackPallets>(sql).FirstOrDefault();
        }

        /// <summary>
        /// 获取当前发货通知单下的所有批次
        /// </summary>
        /// <param name="deliveryOrderKey"></param>
        /// <returns></returns>
        public WhDeliveryBatch[] GetDeliveryBatchsByOrder(string deliveryOrderKey)
        {
            deliveryOrderKey = deliveryOrderKey.SafeKey();
            if (deliveryOrderKey.IsEmpty())
                throw new ArgumentException(Lang.First(320249, "发货通知单主键无效。"));

            var sql = $"select * from {Table<WhDeliveryBatch>()} where _flag = 1 and ord_key = '{deliveryOrderKey}'";
            return Query<WhDeliveryBatch>(sql);
        }

        /// <summary>
        /// 处理未发货托盘
        /// </summary>
        /// <param name="codes"></param>
        /// <returns></returns>
        public WhPackPallets[] GetPalletsByCode(string[] codes)
        {
            if (codes.IsEmpty()) return null;
            //根据最近时间，取出符合的托盘号所对应的数据
            var sql = $"select * from {Table<WhPackPallets>()} where _flag = 1  and pallet_nbr in ('{codes.Map(x => SourceUtility.Escape(x)).Join("', '")}') and status = 2 order by _created desc";
            return Query<WhPackPallets>(sql);
        }

        /// <summary>
        /// 更新托盘状态和拼柜主键。
        /// </summary>
        /// <param name="palletKey">托盘主键。</param> 
        /// <param name="status">状态。</param>
        /// <param name="combineKey">拼柜主键。</param>
        public void UpdatePalletForImportBatch(string palletKey, long status, string combineKey)
        {
            palletKey = palletKey.SafeKey();
            combineKey = combineKey.SafeKey();
            if (palletKey.IsEmpty()) throw new ArgumentException(Lang.First(320262, "参数【托盘主键】无效。"));
            if (combineKey.IsEmpty()) throw new ArgumentException(Lang.First(320263, "参数【拼柜主键】无效。"));
            var sql = $"update {Table<WhPackPallets>()} set status = {status}, combine_key = '{combineKey}' where _flag = 1 and _key = '{palletKey}'";
            var result = Execute(sql);
            if (!result.Success) throw new SqlException(result);
        }




        #region CSHOW-2035 其他出库单页面

        /// <summary>
        /// 最大单据编号
        /// </summary>
        /// <param name="billstr"></param>
        /// <returns></returns>
        public WhOtherStockOut WhOtherStockInCreateBillNo(string billstr)
        {
            string strSql = $@"select top 1 * from wh_other_stockin where bill_no like '{SourceUtility.Escape(billstr)}%'  order by _created desc";
                return this.Query<WhOtherStockOut>(strSql).FirstOrDefault();
        }

        /// <summary>
        /// 单据列表查询
        /// </summary>
        /// <param name="type"></param>
        /// <param name="search"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<WhOtherStockOut> getWhOtherStockOutList(string type, string search, string profile)
        {
            var condition = "";
            if (type.NotEmpty())
            {
                condition = " and bill_type='" + SourceUtility.Escape(type) + "'";
            }
            if (search.NotEmpty())
            {
                condition += " and ( bill_no like '%" + SourceUtility.Escape(search) + "%'  )";
            }
            var sql = $"select * from wh_other_stockout where _flag=1 " + condition + " order by _updated desc";
            return this.Query<WhOtherStockOut>(sql).ToList();
        }

        /// <summary>
        /// 查询OA补充销售入库单-分档出库单-已绑定
        /// </summary>
        /// <param name="pallet_key">托盘内码</param>
        /// <param name="pallet_nbr">托盘号</param>
        /// <returns></returns>
        public bool hasWyApplyStockin(string pallet_key,string pallet_nbr)
        {
            string sql = $@"select * from wh_assembly_status_out a
                                left join wh_apply b on b.applyId = a.applyId
                                 where a.pallet_nbr = '{SourceUtility.Escape(pallet_nbr)}' and a._flag = 1 and b._flag = 1 ";
            return this.Query<assembly_status_out>(sql).ToList().Count > 0;
        }

        /// <summary>
        /// 查询OA托盘移库-已绑定
        /// </summary>
        /// <param name="pallet_key">托盘内码</param>
        /// <param name="pallet_nbr">托盘号</param>
        /// <returns></returns>
        public bool hasMoveStockin(string pallet_key, string pallet_nbr)
        {
            string sql = $@"select a.* from wh_cr_movepallet_log a
                                left join wh_move_order b on a.crmoveorder_key = b._key
                                where a.pallet_key = '{SourceUtility.Escape(pallet_key)}' and a.pallet_nbr = '{SourceUtility.Escape(pallet_nbr)}' and a._flag = 1 and b._flag = 1 ";
            return this.Query<assembly_status_out>(sql).ToList().Count > 0;
        }

        /// <summary>
        /// 最大单据编号
        /// </summary>
        /// <param name="billstr"></param>
        /// <returns></returns>
        public WhOtherStockOut WhOtherStockOutCreateBillNo(string billstr)
        {
            string strSql = $@"select top 1 * from wh_other_stockout where bill_no like '{SourceUtility.Escape(billstr)}%'  order by _created desc";
            return this.Query<WhOtherStockOut>(strSql).FirstOrDefault();
        }

        /// <summary>
        /// 统计其他出库详细单据数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<queryOtherStockoutQty> getWhOtherStockOutQty(string key)
        {
            string searchSql = string.Empty;

            //查询条件
            if (!key.IsEmpty())
            {
                searchSql = "and a._key = '" + SourceUtility.Escape(key) + "'";
            }

            var strsql =
            @"select a._key,c._key pallet_key,c.pallet_qty,d.final_grade,d.materialCode
            into #tcinfo
            from wh_other_stockout a
            left join  wh_other_stockout_entry b on b.parent_key = a._key and b._flag= 1
            left join wh_pack_pallets c on c._key = b.pallet_key 
            left join wh_assembly_status d on c._key = d.pallet_key
            where a._flag=1 and b._flag = 1 and c._flag = 1 " + searchSql + @";

            select distinct a._key,a.pallet_key,a.pallet_qty  into #number from #tcinfo a;

			select a._key,count(a.pallet_key) pallet_qty,sum(a.pallet_qty) serial_qty,b.final_grade,c.materialCode from #number a 
            left join (select a._key,stuff((SELECT ',' + b.final_grade FROM (select distinct a._key,a.final_grade from #tcinfo a) b WHERE b._key = a._key FOR XML path('')), 1, 1, '') final_grade from (select distinct a._key,a.final_grade from #tcinfo a) a group by a._key) b
            on a._key = b._key
            left join (select a._key,stuff((SELECT ',' + b.materialCode FROM (select distinct a._key,a.materialCode from #tcinfo a) b WHERE b._key = a._key FOR XML path('')), 1, 1, '') materialCode from (select distinct a._key,a.materialCode from #tcinfo a) a group by a._key) c
            on a._key = c._key
            group by a._key,b.final_grade,c.materialCode;

			drop table #number;
            drop table #tcinfo;";
            using (var query = Query(strsql))
            {
                return query.Fill<queryOtherStockoutQty>().ToList();
            }
        }
        /// <summary>
        /// 查詢出库单详情
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<WhOtherStockOutEntry> getWhOtherStockOutEntrys(string key)
        {
            string strsql = "select * from wh_other_stockout_entry where parent_key = '" + SourceUtility.Escape(key) + "' and _flag = 1";
            return this.Query<WhOtherStockOutEntry>(strsql).ToList();
        }
        /// <summary>
        /// 检查是否已存在
        /// </summary>
        /// <param name="pallet_nbr"></param>
        /// <returns>存在返回已存的，不存在返回空</returns>
        public string[] CheckExistsForImport(string[] pallet_nbr)
        {
            var keys = pallet_nbr.Distinct().Where(x => x.NotEmpty()).ToArray();
            if (keys.IsEmpty()) return keys;
            var inString = keys.Map(x => SourceUtility.Escape(x)).Join("','");
            var sql =
$@"
select a.pallet_nbr
from wh_pack_pallets a
left join wh_combine b on a._key = b.pallet_key
left join wh_container c on c._key = b.container_key
where a._flag = 1 and b._flag = 1 and c._flag = 1 and a.status = 2 and a.pallet_nbr in ('{inString}')
";
            var result = Source.Column(sql, true);
            result.Ascend();
            return result;
        }

        /// <summary>
        /// 检查出库柜内模块是否与托盘装箱数相同
        /// </summary>
        /// <param name="containerCode">柜（容器）编码。</param>
        /// <returns></returns>
        public string[] CheckCountOfModulesForDelivery(string containerCode)
        {
            if (containerCode.IsEmpty())
                throw new ArgumentNullException(nameof(containerCode),Lang.First(320348, "柜号无效。"));

            var sql = $@"
select x.*
from(
    select a.code, c.pallet_nbr, c.pallet_qty, count(*) as records
    from wh_container a
    left join wh_combine b on a._key = b.container_key
    left join wh_pack_pallets c on c._key = b.pallet_key
    left join wh_assembly_status d on d.pallet_key = c._key and d._flag = 1
    where a._flag = 1 and b._flag = 1 and  c._flag = 1 and c.status> 1  and a.code = '{SourceUtility.Escape(containerCode)}'
    group by a.code, c.pallet_nbr, c.pallet_qty
) x
where x.pallet_qty <> x.records
";


            var result = new List<string>();
            using (var query = Source.Query(sql))
            {
                if (!query.Success) throw new SqlException(query);
                int count = query.Rows;
                for (int i = 0; i < count; i++)
                {
                    string code = query.Text(i, 1);
                    string correct = query.Text(i, 2);
                    string wrong = query.Text(i, 3);
                    if (!code.IsEmpty())
                        result.Add(Lang.First(320349, "托盘【{0}】的数量为 {1}，正确数量应为 {2}。", code, wrong, correct));
                }
            }
            return result.ToArray();
        }
        /// <summary>
        /// 通过托盘获取号组装状态集合
        /// </summary>
        /// <param name="pallets">托盘号</param>
        /// <returns></returns>
        public List<assembly_status> getSerialsBypallets(List<string> pallets)
        {
            var sql = $@"select a._key as pallet_key,a.pallet_nbr,b.serial_nbr,b._key,b.materialCode  from wh_pack_pallets a
                                left join wh_assembly_status b on b.pallet_key = a._key--  b.pallet_nbr = a.pallet_nbr
                                where a._flag = 1 and b._flag =1 and a._key in ('{pallets.Select(x => SourceUtility.Escape(x)).Join("','")}') ";
                return this.Query<assembly_status>(sql).ToList();
        }

        /// <summary>
        /// 获取料号
        /// </summary>
        /// <param name="palletKeys">托盘号</param>
        /// <returns></returns>
        public List<string> GetMaterialCodeByPallets(string[] palletKeys)
        {
            if (palletKeys.IsEmpty()) return new List<string>();
            var sql = $@"select distinct b.materialCode  from wh_pack_pallets a
                                left join wh_assembly_status b on b.pallet_key = a._key--  b.pallet_nbr = a.pallet_nbr
                                where a._flag = 1 and b._flag =1 and a._key  in ('{palletKeys.Map(x => SourceUtility.Escape(x)).Join("','")}') ";
            return Column(sql).FindAll(x => x.NotEmpty()).ToList();
        }

        /// <summary>
        /// 更新组装状态料号
        /// </summary>
        /// <param name="keys">托盘号</param>
        /// <returns></returns>
        public string updateSerialsBypallets(List<string> keys,string newMaterialCode)
        {
            var sql = $@"update wh_assembly_status set materialCode = '{SourceUtility.Escape(newMaterialCode)}'  where _key in ('{keys.Select(x => SourceUtility.Escape(x)).Join("','")}') ";
            return Execute(sql).Message;
        }
        /// <summary>
        /// 获取托盘来源
        /// </summary>
        /// <param name="keys">托盘key</param>
        /// <returns></returns>
        public List<WhPackPallets> GetWhPackPalletsFrom(List<string> keys)
        {
            var sql = $@"select a.*,isnull(g._profile, h.local_factory) as from_profile from wh_pack_pallets a
                                        left join wh_apply g on g.applyid = a.applyId
                                        left join wh_cr_movepallet_log h on h._key = a.cr_key 
                                        where a._flag = 1 
                                        --and g._flag=1 
                                        and  a._key in ('{keys.Select(x => SourceUtility.Escape(x)).Join("','")}')";
                return this.Query<WhPackPallets>(sql).ToList();
        }
        /// <summary>
        /// 其他出库单退回
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public List<WhOtherStockOutReturnEntry> getWhOtherStockOutReturnEntrys(string key)
        {
            string searchSql = string.Empty;
            if (key.IsNotNull() && !key.IsEmpty())
            {
                searchSql = "and parent_key = '" + SourceUtility.Escape(key) + "'";
            }
            string sql = "select * from wh_other_stockout_return_entry where _flag = 1 " + searchSql;
            return this.Query<WhOtherStockOutReturnEntry>(sql).ToList();
        }
        /// <summary>
        /// 单据列表查询
        /// </summary>
        /// <param name="type"></param>
        /// <param name="search"></param>
        /// <param name="profile"></param>
        /// <returns></returns>
        public List<WhOtherStockOutReturn> getWhOtherStockOutReturnList(string type, string search, string profile)
        {
            var condition = "";
            if (type.NotEmpty())
            {
                condition = " and bill_type='" + SourceUtility.Escape(type) + "'";
            }
            if (search.NotEmpty())
            {
                condition += " and ( bill_no like '%" + SourceUtility.Escape(search) + "%'  )";
            }
            var sql = $"select * from wh_other_stockout_return where _flag=1 " + condition + " order by _updated desc";
            return this.Query<WhOtherStockOutReturn>(sql).ToList();
        }
        /// <summary>
        /// 删除其他出库清单表
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string DeleteWhOtherStockOutReturnEntry(string key)
        {
            var strsql = "update wh_other_stockout_return_entry SET  _flag = 2  where parent_key = '" + SourceUtility.Escape(key) + "'";
            IExecute exec = Execute(strsql);
            if (!exec.Success)
            {
                return exec.Message;
            }
            return null;
        }
        #endregion
    }
}
