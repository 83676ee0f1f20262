/*
 * Inserts device-fault records through AccessorBase: a single model returns Insert's string, a
 * list returns the result's Message, or null when Insert returns null.
 */
using System.Collections.Generic;
using Apewer;
using One.MesGroup.Menu;

namespace One.MesGroup.Report
{
    public class UnitExceptionRegistrationService : AccessorBase
    {
        public string AddExceptionTask(VelvetorDeviceFault model)
        {
            return Insert(model, true);
        }

        public string UploadExceptionTask(List<VelvetorDeviceFault> model)
        {
            var iValue = Insert(model);
            return iValue?.Message;
        }
    }
}
