/*
 * Transfer object that pairs an array of serials with one pallet timestamp.
 */
namespace One.MesFactory
{

    /// <summary>组件的传输：组件，以及已包装托盘同步到的时间（0 为不变）。</summary>
    public class SerialSync
    {

        public Serial[] serials { get; set; }

        public long LastPalletEndTime { get; set; }

    }

}
