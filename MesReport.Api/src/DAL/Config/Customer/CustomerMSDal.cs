/*
 * Fetches one customer record from the level-4 interface model by its key.
 */
using Warehouse.Models.mesLevel4;
using Warehouse.Models.DTO;

namespace Warehouse.DAL.Config.Customer
{
    /// <summary>
    /// 客户操作类
    /// </summary>
    public class CustomerMSDal
    {
        /// <summary>
        /// 根据客户ID查询客户
        /// </summary>
        /// <param name="CustomerId"></param>
        /// <returns></returns>
        public customer Query(string CustomerId)
        {
            using (var context = new mesLevel4Model())
            {
                // Find looks up by primary key and yields null when no customer has that id.
                return context.customers.Find(CustomerId);
            }
        }
    }
}
