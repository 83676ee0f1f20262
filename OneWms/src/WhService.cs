/*
 * Warehouse service that writes action logs for records and hands out sub-services. All three Log
 * overloads end in Extensions.Log and differ only in how the table name is found and what they
 * check first. Every sub-service property builds a fresh object on each read; all but WhTask go
 * through Child, so the new service shares this one's Source, Profile and Poly.
 */
using Apewer;
using Apewer.Source;
using System;

namespace One.Wms
{
    public class WhService : WmsService
    {
        #region Log

        /// <summary>
        /// Takes the table name from TRecord's TableAttribute. A missing attribute or an empty name
        /// comes back as a message string, while an empty action throws. A null head logs a null
        /// key.
        /// </summary>
        public virtual String Log<TRecord>(String action, TRecord head, String headKey, Int64 status = 0, String value = null, String userKey = null) where TRecord : WhRecord, new()
        {
            if (action.IsEmpty()) throw new ArgumentNullException(nameof(action));
            Type type = typeof(TRecord);
            TableAttribute tab = TableAttribute.Parse(type, true, false);
            if (!tab) return "模型 " + type.Name + " 不具有表特性。";
            if (tab.Name.IsEmpty()) return "模型 " + type.Name + " 的表名无效。";
            return Extensions.Log(Source, Profile, tab.Name, action, head?.Key, headKey, status, value, userKey);
        }

        public virtual String Log(String model, String action, String head, String headKey, Int64 status = 0, String value = null, String userKey = null)
        {
            if (model.IsEmpty()) throw new ArgumentNullException(nameof(model));
            if (action.IsEmpty()) throw new ArgumentNullException(nameof(action));
            return Extensions.Log(Source, Profile, model, action, head, headKey, status, value, userKey);
        }

        public static String Log(IDbClient source, String profile, String model, String action, String head, String headKey, Int64 status = 0, String value = null, String userKey = null)
        {
            return Extensions.Log(source, profile, model, action, head, headKey, status, value, userKey);
        }

        #endregion

        public OneLanguage Lang { get; internal set; }

        /// <summary>
        /// Built directly rather than through Child, so only Source is passed on, not Profile or
        /// Poly.
        /// </summary>
        public Wh.WhTaskService WhTask => new Wh.WhTaskService(Source, true);

        /// <summary>
        /// Each read creates and initialises a new service, so keep it in a local variable when
        /// several calls should use one instance.
        /// </summary>
        public Wh.WhApplyService Apply => Child<Wh.WhApplyService>();

        public Wh.WhWarehouseService Warehouse => Child<Wh.WhWarehouseService>();

        public WhDelivery.WhDeliveryService Delivery => Child<WhDelivery.WhDeliveryService>();

        /// <summary>
        /// 退货
        /// </summary>
        public WhSalesReturnService SalesReturn => Child<WhSalesReturnService>();
    }
}
