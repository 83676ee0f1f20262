/*
 * Holds the ERP form identifier for operator records as a read-only instance field, so reading it
 * needs an instance.
 */
using Apewer;


namespace One.MesGroup.VelriVex.Models.BDOPERATOR
{
    public class OPERATOR
    {
        
        public readonly string FormId = "BD_OPERATOR";//标识
    }
}
