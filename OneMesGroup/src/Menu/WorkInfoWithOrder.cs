/*
 * Pairs a work id with an order id as two plain strings.
 */
using Apewer;
using One.MesGroup.Server;

namespace One.MesGroup.Menu
{
    public class WorkInfoWithOrder
    {
        public string WorkId { get; set; }
        public string OrderId { get; set; }
    }
}
