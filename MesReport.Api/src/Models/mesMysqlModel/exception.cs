/*
 * Maps a row of js_mes.exceptions. Each row is one recorded error with its origin (application,
 * machine, host, URL, HTTP method, IP address), message and detail texts, and fields for a hash, a
 * duplicate count and a deletion date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Warehouse.Models.mesMysqlModel
{
    [Table("js_mes.exceptions")]
    public class exception
    {
        /// <summary>
        /// Id carries no [Key] attribute; it becomes the key through the naming convention that
        /// picks a property called Id.
        /// </summary>
        public long Id { get; set; }

        [Required]
        [StringLength(40)]
        public string GUID { get; set; }

        [Required]
        [StringLength(50)]
        public string ApplicationName { get; set; }

        [Required]
        [StringLength(50)]
        public string MachineName { get; set; }

        public DateTime CreationDate { get; set; }

        [Required]
        [StringLength(100)]
        public string Type { get; set; }

        public bool IsProtected { get; set; }

        [StringLength(100)]
        public string Host { get; set; }

        [StringLength(500)]
        public string Url { get; set; }

        [StringLength(10)]
        public string HTTPMethod { get; set; }

        [StringLength(40)]
        public string IPAddress { get; set; }

        [StringLength(100)]
        public string Source { get; set; }

        [StringLength(1000)]
        public string Message { get; set; }

        /// <summary>
        /// 1073741823 is 2^30 − 1, so Detail, SQL and FullJson are effectively unbounded text
        /// rather than short columns.
        /// </summary>
        [StringLength(1073741823)]
        public string Detail { get; set; }

        public int? StatusCode { get; set; }

        [StringLength(1073741823)]
        public string SQL { get; set; }

        public DateTime? DeletionDate { get; set; }

        [StringLength(1073741823)]
        public string FullJson { get; set; }

        public int? ErrorHash { get; set; }

        /// <summary>
        /// DuplicateCount is non-nullable and starts at 0 on a new instance, while ErrorHash may
        /// stay null.
        /// </summary>
        public int DuplicateCount { get; set; }
    }
}
