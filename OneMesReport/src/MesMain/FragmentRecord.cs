/*
 * Every quantity is a double, so dividing a loss by InputQuantity needs no cast, and a zero input
 * gives infinity or NaN rather than an exception.
 */
namespace One.MesMain
{
    /// <summary>电池片碎片记录（mes_main 的 FragmentRecord 表）：投入数量和各类损耗数量。</summary>
    public class FragmentRecord
    {
        public double InputQuantity { get; set; }

        public double MaterialLoss { get; set; }

        public double MachineLoss { get; set; }

        public double StringLoss { get; set; }

        public double FoldLoss { get; set; }

        public double ArtificialLoss { get; set; }
    }
}
