/*
 * Plain carrier with no logic. The pallets travel as one string, not as a list.
 */
namespace One.MesFactory
{

    /// <summary>已删托盘的传输：托盘号列表，形如 ('P1', 'P2')，以及最后一个托盘的删除时间。</summary>
    public class DeletePallet
    {

        public string Pallets { get; set; }

        public long LastPalletEndTime { get; set; }

    }

}
