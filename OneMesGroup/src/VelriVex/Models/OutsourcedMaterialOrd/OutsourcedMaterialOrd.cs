/*
 * Holds the ERP form identifier for outsourced material lists as a read-only instance field.
 */
using Apewer;


namespace One.MesGroup.VelriVex.Models.OutsourcedMaterialOrd
{
    public class OutsourcedMaterialOrd
    {
        public readonly string FormId = "SUB_PPBOM"; //委外用料清单
    }
}
