/*
 * Plain shape with no Table attribute or RmRecord base. It holds an option row with its type's
 * TypeId and TypeName, an integer Status, and both a text CreateTime and a long _created.
 */
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    /// <summary>Shape of the rows and values the warehouse code passes under this name.</summary>
    public class ROptionPageModel
    {
        public string CreateUserId { get; set; }

        public string CreateUserName { get; set; }

        public string Id { get; set; }

        public string TypeId { get; set; }

        public string TypeName { get; set; }

        public string Remark { get; set; }

        public string Code { get; set; }

        public int Status { get; set; }

        public string CreateTime { get; set; }

        public string NccCode { get; set; }

        public string Type { get; set; }

        public long _created { get; set; }
    }
}
