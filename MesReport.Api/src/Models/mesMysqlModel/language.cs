/*
 * Maps a row of js_mes.languages: a numeric Id plus a required code of up to 10 characters and a
 * display name of up to 50.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.languages")]
    public class language
    {
        public int Id { get; set; }

        [Required]
        [StringLength(10)]
        public string LanguageId { get; set; }

        [Required]
        [StringLength(50)]
        public string LanguageName { get; set; }
    }
}
