/*
 * Holds the ERP form identifier for return requests as a read-only instance field.
 */
using Apewer;


namespace One.MesGroup.VelriVex.Models.OutsourcedMaterialReturn
{
    public class OutsourcedMaterialReturn
    {
        public readonly string FormId = "SUB_RETURNMTRL"; //退料请求单
    }
}
