/*
 * Exposes four progress counters as long properties, each stored as a variable row keyed by the
 * property's own name through nameof. Every read goes through Service.GetVariable and converts
 * with Int64, and every write formats the value as text for SetVariable. Nothing is cached, so
 * each property access calls the service.
 */
using Apewer;
using Apewer.Source;

namespace One.MesFactory
{

    /// <summary>聚合库中同步进度的变量。</summary>
    public class Variables
    {

        Service _service;

        public Variables(IDbClient source)
        {
            _service = new Service(source);
        }

        /// <summary>已同步的包装托盘的最后完成时间。</summary>
        public long LastPalletEndTime { get => Get(nameof(LastPalletEndTime)); set => Set(nameof(LastPalletEndTime), value); }

        /// <summary>已清理的已删托盘的最后删除时间。</summary>
        public long UpdatedDeleted { get => Get(nameof(UpdatedDeleted)); set => Set(nameof(UpdatedDeleted), value); }

        /// <summary>已同步的入库日志的最后 ID。</summary>
        public long SyncPalletStockInLastID { get => Get(nameof(SyncPalletStockInLastID)); set => Set(nameof(SyncPalletStockInLastID), value); }

        /// <summary>已同步的出库日志的最后 ID。</summary>
        public long SyncPalletStockOutLastID { get => Get(nameof(SyncPalletStockOutLastID)); set => Set(nameof(SyncPalletStockOutLastID), value); }

        long Get(string name) => _service.GetVariable(name).Int64();

        void Set(string name, long value)
        {
            var error = _service.SetVariable(name, value.ToString());
            // A non-empty error string from SetVariable is thrown as a SqlException, so a failed
            // write surfaces to the caller.
            if (error.NotEmpty()) throw new SqlException(error);
        }

    }

}
