/*
 * Stores a named preference for a user, identified by PreferenceType and Name. Its Value string
 * has a length limit of 1073741823 characters.
 */
namespace Warehouse.Models.mesMysqlModel
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;

    [Table("js_mes.userpreferences")]
    public class userpreference
    {
        public int UserPreferenceId { get; set; }

        public long UserId { get; set; }

        [Required]
        [StringLength(100)]
        public string PreferenceType { get; set; }

        [Required]
        [StringLength(200)]
        public string Name { get; set; }

        /// <summary>
        /// Value is the only optional string in this class.
        /// </summary>
        [StringLength(1073741823)]
        public string Value { get; set; }
    }
}
