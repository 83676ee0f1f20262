/*
 * Check rule row linking a rule id, name and type to a material type id.
 */
using Apewer.Source;

namespace One.Wms
{
    [Table(AllProperties = true)]
    public class RCheckRulesList
    {
        public string Id { get; set; }
        public string MaterialTypeId { get; set; }
        public string RuleName { get; set; }
        public string RuleType { get; set; }
    }
}
