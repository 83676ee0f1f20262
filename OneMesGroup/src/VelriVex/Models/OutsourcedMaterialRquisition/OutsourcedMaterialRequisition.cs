/*
 * Holds the ERP form identifier for issue requests as a read-only instance field.
 */
using Apewer;


namespace One.MesGroup.VelriVex.Models.OutsourcedMaterialRquisition
{
    public class OutsourcedMaterialRequisition
    {
        public readonly string FormId = "SUB_PickMtrl"; //发料请求单
    }
}
