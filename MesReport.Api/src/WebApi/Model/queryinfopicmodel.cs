/*
 * Four unvalidated strings; Sort and IsAll are held as text, not as numbers or booleans.
 */
namespace Warehouse.WebApi.Model
{

    public class queryinfopicmodel
    {
        public string PicUrl { get; set; }

        public string Sort { get; set; }

        public string serialNbr { get; set; }

        public string IsAll { get; set; }

    }
}
