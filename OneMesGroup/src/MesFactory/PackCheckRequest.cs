/*
 * Carries pallet checks and their details as two lists, both non-null by default.
 */
using System.Collections.Generic;

namespace One.MesFactory
{

    /// <summary>托盘报检的传输：报检单和它们的托盘明细。</summary>
    public class PackCheckRequest
    {

        public List<PalletCheck> checks { get; set; } = new List<PalletCheck>();

        public List<PalletCheckDetail> details { get; set; } = new List<PalletCheckDetail>();

    }

}
