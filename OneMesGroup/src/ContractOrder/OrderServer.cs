/*
 * Reads and writes sale orders, sale requirement bills and order files through the AccessorBase
 * query helpers. An order in biz_sale_order points to its requirement bill through sales_slip_key,
 * and a requirement bill points to its contract through contract_key. Rows with _flag = 1 count as
 * live, and DeleteOrder marks an order deleted by setting _flag to 2 without removing the row. The
 * order write methods return null on success and a database or validation message otherwise. The
 * quantity helpers compute how much of a contract is still unallocated and how much of a
 * requirement bill is already split into orders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apewer;
using Apewer.Source;
using System.Security.Cryptography.X509Certificates;
using One.MesGroup.Server;
using One.MesGroup.Account;

namespace One.MesGroup.ContractOrder
{
    /// <summary>
    /// 合同订单服务端操作类
    /// </summary>
    public class OrderServer : AccessorBase
    {
        /// <summary>
        /// 获取生产订单
        /// </summary>
        /// <param name="keyCode">订单_key</param>
        /// <returns></returns>
        public List<SaleOrder> GetOrderList(string keyCode)
        {
            // Only live orders (_flag = 1) of the given requirement bill are returned; an empty
            // list means there are none, not that an error occurred.
            string sql = " select * from biz_sale_order  where sales_slip_key = @keyCode and _flag = 1";
            // SqlValue turns a null key into an empty string, so a null keyCode looks for rows
            // whose sales_slip_key is empty instead of sending a null parameter.
            var parameters = new Dictionary<string, object> { { "@keyCode", SqlValue(keyCode) } };
            return Query<SaleOrder>(sql, parameters).ToList();
        }

        /// <summary>
        /// 获取需求单
        /// </summary>
        /// <param name="keyCode">需求单KEY</param>
        /// <returns></returns>
        public SaleRequire GetSaleDemand(string keyCode)
        {
            // A requirement bill must also have bill_status above 0; FirstOrDefault gives null
            // when the key is unknown, the bill is deleted, or its status is 0 or below.
            string sql = " select * from biz_sale_require  where _key = @keyCode and _flag = 1 and bill_status > 0";
            var parameters = new Dictionary<string, object> { { "@keyCode", SqlValue(keyCode) } };
            return Query<SaleRequire>(sql, parameters).FirstOrDefault();
        }
        /// <summary>
        /// 删除生产单
        /// </summary>
        /// <param name="keyCode">订单KEY</param>
        /// <param name="user">用户</param>
        public string DeleteOrder(string keyCode, User user)
        {
            // Soft delete: the row stays with _flag 2, so every reader that filters on _flag = 1
            // stops seeing it, and the deleting user's key and name are recorded. The update time
            // is formatted into the text by Lucid and is not passed as a parameter.
            string updateSql = $"update biz_sale_order set _flag = 2, _updated = '{DateTime.Now.Lucid()}',delete_id = @userKey,delete_name =@userName  where _key = @keyCode; ";
            var parameters = new Dictionary<string, object>
            {
                { "@userKey", SqlValue(user.Key) },
                { "@userName", SqlValue(user.Name) },
                { "@keyCode", SqlValue(keyCode) }
            };
            IExecute execute = Execute(updateSql, parameters);
            // Null means success, so callers treat any non-null string as the failure message.
            if (!execute.Success)
            {
                return execute.Message;
            }
            return null;
        }
        /// <summary>
        /// 发布生产单
        /// </summary>
        /// <param name="keyCode">订单KEY</param>
        /// <param name="user">用户</param>
        public string PublishOrder(string keyCode,User user,string status)
        {
            // Writes the caller's status value into status and stamps the publisher and the update
            // time; it uses the same null-on-success convention as DeleteOrder.
            string updateSql = $"update biz_sale_order set status=@status,  _updated = '{DateTime.Now.Lucid()}',publisher_id = @userKey,publisher_name =@userName  where _key = @keyCode; ";
            var parameters = new Dictionary<string, object>
            {
                { "@status", status },
                { "@userKey", SqlValue(user.Key) },
                { "@userName", SqlValue(user.Name) },
                { "@keyCode", SqlValue(keyCode) }
            };
            IExecute execute = Execute(updateSql, parameters);
            if (!execute.Success)
            {
                return execute.Message;
            }
            return null;
        }
        /// <summary>
        /// 关闭订单
        /// </summary>
        /// <param name="keyCode">订单KEY</param>
        /// <param name="status">订单状态</param>
        public string CloseOrder(string keyCode, string status)
        {
            // Changes data_status, a different column from the status written by PublishOrder, and
            // records only the update time.
            string updateSql = $"update biz_sale_order set data_status=@status,  _updated = '{DateTime.Now.Lucid()}'  where _key = @keyCode; ";
            var parameters = new Dictionary<string, object>
            {
                { "@status", status },
                { "@keyCode", SqlValue(keyCode) }
            };
            IExecute execute = Execute(updateSql, parameters);
            if (!execute.Success)
            {
                return execute.Message;
            }
            return null;
        }
        /// <summary>
        /// 获取符合拆单单据，且非关闭
        /// </summary>
        /// <returns>销售单据集</returns>
        public List<SaleBillList> GetSaleList()
        {
            // The inner query sums sale_num of the live orders for each live requirement bill with
            // bill_status above 0, and counts a missing quantity as 0. The outer joins add the
            // customer description from option_source. The last filter keeps bills that are not
            // over-split: require_qty 100 with orders of 30 and 50 gives saleNumAll 80 and is
            // kept, a bill with no orders gives 0 and is kept, and orders summing to 120 drop it.
            string sql = @"select ke.*,d.description as customer from  (
                                SELECT s._key ,s.bill_no,ISNULL(s.require_qty, 0) as number,ISNULL(sum(o.sale_num),0) as  saleNumAll,s.contract_key conkey  FROM biz_sale_require s
                                left join biz_sale_order o on s._key=o.sales_slip_key and o._flag = 1
							where s.bill_status > 0 and s._flag = 1 
                                GROUP BY s._key ,s.bill_no,s.require_qty,s.contract_key ) ke
                            left join biz_contract c on c._key=ke.conkey
                            left join option_source d on c.customer = d.code and d.group_code = 'Customer'
                            where ke.number>= ke.saleNumAll";
            // The query result is disposed after Fill. A failed query becomes an exception here,
            // whereas the write methods return the message.
            using (var query = Query(sql))
            {
                if (!query.Success) throw new Exception(query.Message);
                var bills = query.Fill<SaleBillList>();
                return bills.ToList();
            }
        }
        /// <summary>
        /// 保存订单
        /// </summary>
        /// <param name="saleOrder"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public string SaveabledOrder(SaveOrderRequest saleOrder, User user)
        {
            string sql = string.Empty;
            Dictionary<string, object> parameters;
            // A null or empty key means a new order is inserted; any other key updates the row
            // that has that _key.
            if (string.IsNullOrEmpty(saleOrder.key))
            {
                // On insert, the order number must be unique among live rows only. The update
                // check below also compares against live rows only.
                string existsBillno = "select _key from biz_sale_order where sale_nbr=@sale_nbr and _flag =1";
                IQuery iQuery = Query(existsBillno, new Dictionary<string, object> { { "@sale_nbr", SqlValue(saleOrder.sale_nbr) } });
                // A failed lookup is treated like a duplicate, so the caller gets the same
                // "already exists" message and nothing is written.
                if (!iQuery.Success || iQuery.Rows > 0)
                {
                    return "订单号" + saleOrder.sale_nbr + "已存在，请确认";
                }
                // A new order starts live, with status 1, data_status 1 and workorder_num 0. The
                // creator is stored, and the current time is stored twice, once in Stamp form and
                // once in Lucid form.
                sql = @"INSERT INTO [biz_sale_order]( [_key] ,_flag,[sales_slip_key], [sale_nbr], [sale_num], [product_num],[workorder_num], [product_factory], [delivery_factory], [product_endtime], [remarks], [create_stamp], [status],[data_status], [creater_id], [creater_name], [_created]) 
                                         VALUES (@key,1 ,@sales_slip_key, @sale_nbr, @sale_num, @product_num,0, @product_factory, @delivery_factory, @product_endtime, @remarks, @create_stamp, 1,1, @creater_id, @creater_name, @created);";
                parameters = new Dictionary<string, object>
                {
                    { "@key", TextUtility.Key() },
                    { "@sales_slip_key", SqlValue(saleOrder.sales_slip_key) },
                    { "@sale_nbr", SqlValue(saleOrder.sale_nbr) },
                    { "@sale_num", SqlValue(saleOrder.sale_num) },
                    { "@product_num", SqlValue(saleOrder.product_num) },
                    { "@product_factory", SqlValue(saleOrder.product_factory) },
                    { "@delivery_factory", SqlValue(saleOrder.delivery_factory) },
                    { "@product_endtime", SqlValue(saleOrder.product_endtime) },
                    { "@remarks", SqlValue(saleOrder.remarks) },
                    { "@create_stamp", DateTime.Now.Stamp() },
                    { "@creater_id", SqlValue(user.Key) },
                    { "@creater_name", SqlValue(user.Name) },
                    { "@created", DateTime.Now.Lucid() }
                };
            }
            else
            {
                // The duplicate check leaves out the order's own row, so saving an order with an
                // unchanged sale_nbr does not report the order as a duplicate of itself.
                string existsBillno = "select _key from biz_sale_order where sale_nbr=@sale_nbr and _key!=@key and _flag =1";
                IQuery iQuery = Query(existsBillno, new Dictionary<string, object> { { "@sale_nbr", SqlValue(saleOrder.sale_nbr) }, { "@key", SqlValue(saleOrder.key) } });
                if (!iQuery.Success || iQuery.Rows > 0)
                {
                    return "订单号" + saleOrder.sale_nbr + "已存在，请确认";
                }
                // Only the editable fields are rewritten; status, data_status, _flag and the
                // creator fields keep their stored values.
                sql = @"UPDATE [biz_sale_order] SET    [sales_slip_key] = @sales_slip_key,
                                                              [sale_nbr] = @sale_nbr, 
                                                              [sale_num] = @sale_num, 
                                                              [product_num] = @product_num, 
                                                              [product_factory] = @product_factory, 
                                                              [delivery_factory] = @delivery_factory, 
                                                              [product_endtime] = @product_endtime, 
                                                              [remarks] = @remarks, 
                                                              [_updated] = @updated
                                                               WHERE [_key] = @key ";
                parameters = new Dictionary<string, object>
                {
                    { "@sales_slip_key", SqlValue(saleOrder.sales_slip_key) },
                    { "@sale_nbr", SqlValue(saleOrder.sale_nbr) },
                    { "@sale_num", SqlValue(saleOrder.sale_num) },
                    { "@product_num", SqlValue(saleOrder.product_num) },
                    { "@product_factory", SqlValue(saleOrder.product_factory) },
                    { "@delivery_factory", SqlValue(saleOrder.delivery_factory) },
                    { "@product_endtime", SqlValue(saleOrder.product_endtime) },
                    { "@remarks", SqlValue(saleOrder.remarks) },
                    { "@updated", DateTime.Now.Lucid() },
                    { "@key", SqlValue(saleOrder.key) }
                };
            }
            // Both branches end here, each with its own sql and parameters.
            IExecute execute = Execute(sql, parameters);
            if (!execute.Success)
            {
                return execute.Message;
            }
            return null;
        }
        /// <summary>
        /// 强行返回起用状态
        /// </summary>
        /// <param name="billno"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public string ReturnUsenum(string billno,int status)
        {
            // status is an int, so formatting it into the text yields only digits, and the bill
            // number goes in as a parameter. Rows are matched by sale_nbr, not by _key, and
            // without a _flag condition, so every row carrying that number is set.
            string sql = string.Format(@"UPDATE [biz_sale_order] SET   [data_status] = {0}  WHERE [sale_nbr] = @billno ", status);
            IExecute execute = Execute(sql, new Dictionary<string, object> { { "@billno", SqlValue(billno) } });
            if (!execute.Success)
            {
                return execute.Message;
            }
            return null;
        }
        /// <summary>
        /// 获取销售需求单
        /// </summary>
        /// <param name="keyCode">合同KEY</param>
        /// <returns></returns>
        public List<SaleRequire> GetSaleRequireListByContract(string keyCode)
        {
            // Lists all live requirement bills of a contract whatever their bill_status, unlike
            // GetSaleDemand.
            string sql = " select * from biz_sale_require  where contract_key = @keyCode and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@keyCode", SqlValue(keyCode) } };
            return Query<SaleRequire>(sql, parameters).ToList();
        }
        /// <summary>
        /// 获取销售需求单
        /// </summary>
        /// <param name="billno">需求单号</param>
        /// <returns></returns>
        public bool HasSaleRequireListByBillno(string billno)
        {
            string sql = " select * from biz_sale_require  where bill_no = @billno and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@billno", SqlValue(billno) } };
            // True when at least one live requirement bill already carries this number.
            return Query<SaleRequire>(sql, parameters).ToList().NotEmpty();
        }
        /// <summary>
        /// 添加销售单需求单
        /// </summary>
        /// <param name="saleRequire">销售单需求单</param>
        public string AddsaleRequire(SaleRequire saleRequire)
        {
            return Insert<SaleRequire>(saleRequire);
        }
        /// <summary>
        /// 获取销售单需求单
        /// <param name="keyCode">需求单Key</param>
        /// </summary>
        public SaleRequire GetSaleRequire(string keyCode)
        {
            return Get<SaleRequire>(keyCode);
        }
        /// <summary>
        /// 获取销售单文件单
        /// <param name="keyCode">文件单Key</param>
        /// </summary>
        public OrderFile GetOrderFileBykey(string keyCode)
        {
            return Get<OrderFile>(keyCode);
        }
        /// <summary>
        /// 获取销售单文件单
        /// <param name="keyCode">文件单Key</param>
        /// </summary>
        public List<OrderFile> GetOrderFileListBykey(string keyCode)
        {
            // Files belong to a bill through bill_key, and only live files are listed.
            string sql = " select * from biz_sale_file  where bill_key = @keyCode and _flag = 1";
            var parameters = new Dictionary<string, object> { { "@keyCode", SqlValue(keyCode) } };
            return Query<OrderFile>(sql, parameters).ToList();
        }
        /// <summary>
        /// 修改销售单需求单
        /// <param name="saleRequire">销售单需求单</param>
        /// </summary>
        public string UpdatesaleRequire(SaleRequire saleRequire)
        {
           
            return Update<SaleRequire>(saleRequire);
        }

        /// <summary>
        /// 删除销售单需求单
        /// <param name="key">需求单Key</param>
        /// </summary>
        public string DeletesaleRequire(string key)
        {

            return Delete<SaleRequire>(key);
        }
        /// <summary>
        /// 获取销售合同可用数量
        /// </summary>
        /// <param name="key">合同KEY</param>
        /// <returns></returns>
        public long GetContractLeftQty(string key)
        {
            // The key is embedded in the SQL text, so single quotes are doubled to keep it one
            // literal. A null key stays null and interpolates as an empty literal.
            string escapedKey = key?.Replace("'", "''");
            // The free quantity is the contract number minus the sum of require_qty over the
            // contract's live requirement bills. For example, number 500 with bills of 200 and 100
            // gives 200. With no bills the left join yields null, which counts as 0, so the result
            // is 500. Bills totalling 600 give -100.
            string sql = $@" SELECT ISNULL(a.number,0) - ISNULL(b.useqty,0)  FROM biz_contract a 
                                LEFT JOIN (
                                select sum(require_qty) as useqty,contract_key from biz_sale_require  where contract_key = '{escapedKey}' and _flag = 1 GROUP BY contract_key
                                ) b on b.contract_key = a._key where a._key = '{escapedKey}' and a._flag = 1";
            return Convert.ToInt64(Cell(sql));
        }
        /// <summary>
        /// 获取销售订单拆单数量
        /// </summary>
        /// <param name="key">需求单KEY</param>
        /// <returns></returns>
        public long GetSarerequiresplitQty(string key)
        {
            string escapedKey = key?.Replace("'", "''");
            // GROUP BY returns no row when the requirement has no live orders, so the cell is
            // empty and the method returns 0. Otherwise, orders of 30 and 50 give 80.
            string sql = $"select sum(sale_num) as useqty from biz_sale_order  where sales_slip_key = '{escapedKey}' and _flag = 1 GROUP BY sales_slip_key";
            string value= Cell(sql);
            if (!value.IsEmpty())
            {
                return Convert.ToInt64(value);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps null to an empty string, so every parameter passed through SqlValue is non-null.
        /// </summary>
        static object SqlValue(object value) => value ?? "";
    }
}
