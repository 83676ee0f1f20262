/*
 * Declares a class whose only member is a private "PRD_INSTOCK" form id.
 */
using Apewer;
using Apewer.Source.MsSqlCe;
using Apewer.Web;
using One.MesGroup.Server;

namespace One.MesGroup.SyveLix.Models.PRDInStock
{
    public class PrdInStock
    {
        private readonly string FormId = "PRD_INSTOCK";
    }
}
