using Apewer.Source;
using System;
using System.Linq;

namespace One.MesReport.Cron.Level2
{
    /// <summary>
    /// telvofen EAP 客户端。
    /// </summary>
    internal class GalvevexEAP
    {
        /// <summary>
        ///  
        /// telvofen EAP 数据库。
        /// 
        /// </summary>
        IDbClient Source;

        /// <summary>
        ///  
        /// 接受 <code>SqlClient</code> 数据库对象，初始化客户端。
        /// 
        /// </summary>
        /// <param name="source">
        /// 
        /// telvofen EAP 数据库客户端。
        /// 
        /// </param>
        public GalvevexEAP(IDbClient source)
        {
            Source = source;
        }
        /// <summary>
        /// 获取  <code>Device</code>   <code>WKS</code> 映射。
        /// </summary>
        public Apewer.TextSet QueryWksId()
        {
            // Keys are device codes and values are workstation ids; codes or wks blank after
            // trimming are skipped.
            var result = new Apewer.TextSet(false);

            // 无源，返回。
            if (Source == null)
            {
                return result;
            }

            using (var execute = Source.Query("select code, wks from device"))
            {
                var rows = execute.Rows;
                for (var i = 0; i < rows; i++)
                {
                    var code = execute.Text(i, 0).Trim();
                    var wks = execute.Text(i, 1).Trim();
                    if (code.NotEmpty() && wks.NotEmpty())
                    {
                        // If a code appears more than once, the last row read wins.
                        result[code] = wks;
                    }
                }
            }

            return result;

        }

    }

}
