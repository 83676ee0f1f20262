/*
 * Builds and runs one SQL Server query that reports, for today's server date and a single area
 * code, how many records fall into each two-hour bucket of the day. A fixed list of twelve bucket
 * starts (0, 2, ..., 22) is left-joined to four grouped subqueries. The first counts workstation
 * visits per process code. The second counts rows from the iv table, and the last two count rows
 * from the el table with process code HEL and QEL. The caller's area code is placed into every
 * subquery as a quoted literal, the query runs through a mesModel instance, and each result row
 * comes back as a dynamic object.
 */
using System;
using System.Collections.Generic;
using Apewer;
using Apewer.Data;
using Apewer.Collections;
using Apewer.Internals;
using System.Linq;

namespace Warehouse.DAL.Order
{
    public partial class Order
    {
        /// <summary>
        /// Returns one dynamic row per two-hour bucket in which today's workstation visit records
        /// exist for workshop, with area_code, times and the count columns; counts with no matching
        /// rows read 0 through ISNULL. In GZ each SUM(CASE ... THEN 1 ELSE 0 END) counts the
        /// bucket's visits whose workstation has the named process_code, while COUNT(serial_nbr) in
        /// IV, HEL and QEL counts rows with a non-null serial_nbr. A day with visits only between
        /// 08:00 and 11:59 yields two rows, times 8 and 10. The query has no ORDER BY, so row order
        /// is left to the server.
        /// </summary>
        public List<dynamic> TwohoursHJYL(string workshop)
        {
            // Doubling each single quote keeps the whole value inside the one quoted literal that
            // every IN list holds, so it is matched as exactly one area code; A'B becomes A''B,
            // which SQL Server reads back as A'B. A value such as A,B is likewise compared as one
            // code, not two. The ?. operator leaves null as null, and concatenation then inserts
            // nothing, giving IN (''); any visits with an empty area_code are then removed by the
            // final WHERE, so no rows come back.
            workshop = workshop?.Replace("'", "''");
            // Each subquery maps DATEPART(HH, ...) to the even hour at or below it. A visit at
            // 13:45 gives hour 13, which passes >= 12 and < 14, so times is '12'. That CASE yields
            // strings while timeData.times is an int, and SQL Server converts the string to int
            // for the join, so '12' meets row 12. The YEAR/MONTH/DAY tests keep only rows dated on
            // the server's current day. With one area in each IN list, every subquery has at most
            // one row per bucket, so joining on times alone cannot multiply rows. The closing
            // WHERE drops buckets with no GZ row even when iv or el counts exist for them.
            string sql = @"WITH timeData
AS (SELECT 0 AS times
    UNION ALL
    SELECT 2 AS times
    UNION ALL
    SELECT 4 AS times
    UNION ALL
    SELECT 6 AS times
    UNION ALL
    SELECT 8 AS times
    UNION ALL
    SELECT 10 AS times
    UNION ALL
    SELECT 12 AS times
    UNION ALL
    SELECT 14 AS times
    UNION ALL
    SELECT 16 AS times
    UNION ALL
    SELECT 18 AS times
    UNION ALL
    SELECT 20 AS times
    UNION ALL
    SELECT 22 AS times)
SELECT CASE
           WHEN ISNULL(GZ.area_code, '') <> '' THEN
               GZ.area_code
           ELSE
    (CASE
         WHEN ISNULL(IV.area_code, '') <> '' THEN
             IV.area_code
         ELSE
    (CASE
         WHEN ISNULL(HEL.area_code, '') <> '' THEN
             HEL.area_code
         ELSE
    (CASE
         WHEN ISNULL(QEL.area_code, '') <> '' THEN
             QEL.area_code
         ELSE
             ''
     END
    )
     END
    )
     END
    )
       END AS area_code,
       timeData.times,
       ISNULL(GZ.焊接, 0) AS '焊接',
       ISNULL(GZ.叠层, 0) AS '叠层',
       ISNULL(QEL.el, 0) AS qel,
       ISNULL(GZ.层压, 0) AS '层压',
       ISNULL(GZ.层压后检验, 0) AS '层压后检验',
       ISNULL(GZ.装框, 0) AS '装框',
       ISNULL(GZ.清洗, 0) AS '清洗',
       ISNULL(IV.iv, 0) AS iv,
       ISNULL(HEL.el, 0) AS el
FROM timeData
    LEFT JOIN
    (
        SELECT CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                        AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                       '0'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                        AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                       '2'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                        AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                       '4'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                        AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                       '6'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '8'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                       '20'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                        AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                       '22'
               END times,
               SUM(   CASE
                            WHEN b.process_code = 'M10' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 焊接,
               SUM(   CASE
                            WHEN b.process_code = 'M15' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 叠层,
               SUM(   CASE
                            WHEN b.process_code = 'N30' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压,
               SUM(   CASE
                            WHEN b.process_code = 'N40' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 层压后检验,
               SUM(   CASE
                            WHEN b.process_code = 'M45' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 装框,
               SUM(   CASE
                            WHEN b.process_code = 'N50' THEN
                                1
                            ELSE
                                0
                        END
                    ) AS 清洗,
               --COUNT(CASE WHEN b.process_code = 'N60' THEN 1 END) AS 全检,
               b.area_code
        FROM [mes_main].[dbo].[trace_workstation_visit] a
            LEFT JOIN mes_main.dbo.config_workstation b
                ON a.wks_id = b.wks_id
        WHERE b.area_code IN ( '" + workshop + @"' )
              AND YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())
        GROUP BY CASE
                     WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                          AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                         '0'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                          AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                         '2'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                          AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                         '4'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                          AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                         '6'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                          AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                         '8'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                          AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                         '10'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                          AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                         '12'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                          AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                         '14'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                          AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                         '16'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                          AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                         '18'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                          AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                         '20'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                          AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                         '22'
                 END,
                 b.area_code
    ) GZ
        ON GZ.times = timeData.times
    LEFT JOIN
    (
        SELECT COUNT(serial_nbr) AS iv,
               CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                        AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                       '0'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                        AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                       '2'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                        AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                       '4'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                        AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                       '6'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '8'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                       '20'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                        AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                       '22'
               END times,
               ZD.area_code
        FROM [mes_level2_iface].[dbo].[iv] a
            LEFT JOIN mes_main.dbo.config_workstation ZD
                ON a.wks_id = ZD.wks_id
        WHERE ZD.area_code IN ( '" + workshop + @"' )
              AND YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())
        GROUP BY CASE
                     WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                          AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                         '0'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                          AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                         '2'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                          AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                         '4'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                          AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                         '6'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                          AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                         '8'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                          AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                         '10'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                          AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                         '12'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                          AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                         '14'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                          AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                         '16'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                          AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                         '18'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                          AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                         '20'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                          AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                         '22'
                 END,
                 ZD.area_code
    ) IV
        ON IV.times = timeData.times
    --AND GZ.area_code = IV.area_code
    LEFT JOIN
    (
        SELECT COUNT(serial_nbr) AS el,
               CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                        AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                       '0'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                        AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                       '2'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                        AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                       '4'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                        AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                       '6'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '8'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                       '20'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                        AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                       '22'
               END times,
               ZD.area_code
        FROM [mes_level2_iface].[dbo].[el] a
            LEFT JOIN mes_main.dbo.config_workstation ZD
                ON a.wks_id = ZD.wks_id
        WHERE a.process_code = 'HEL'
              AND ZD.area_code IN ( '" + workshop + @"' )
              AND YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())
        GROUP BY CASE
                     WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                          AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                         '0'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                          AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                         '2'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                          AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                         '4'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                          AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                         '6'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                          AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                         '8'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                          AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                         '10'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                          AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                         '12'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                          AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                         '14'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                          AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                         '16'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                          AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                         '18'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                          AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                         '20'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                          AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                         '22'
                 END,
                 ZD.area_code
    ) HEL
        ON HEL.times = timeData.times
    --AND GZ.area_code = HEL.area_code
    LEFT JOIN
    (
        SELECT COUNT(serial_nbr) AS el,
               CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                        AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                       '0'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                        AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                       '2'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                        AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                       '4'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                        AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                       '6'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '8'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '14'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '16'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                       '18'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                        AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                       '20'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                        AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                       '22'
               END times,
               ZD.area_code
        FROM [mes_level2_iface].[dbo].[el] a
            LEFT JOIN mes_main.dbo.config_workstation ZD
                ON a.wks_id = ZD.wks_id
        WHERE a.process_code = 'QEL'
              AND ZD.area_code IN ( '" + workshop + @"' )
              AND YEAR(a.wks_visit_date)= YEAR(GETDATE()) and month(a.wks_visit_date)= month(GETDATE()) and day(a.wks_visit_date)= day(GETDATE())
        GROUP BY CASE
                     WHEN DATEPART(HH, a.wks_visit_date) >= '0'
                          AND DATEPART(HH, a.wks_visit_date) < '2' THEN
                         '0'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '2'
                          AND DATEPART(HH, a.wks_visit_date) < '4' THEN
                         '2'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '4'
                          AND DATEPART(HH, a.wks_visit_date) < '6' THEN
                         '4'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '6'
                          AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                         '6'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                          AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                         '8'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                          AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                         '10'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                          AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                         '12'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                          AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                         '14'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                          AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                         '16'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                          AND DATEPART(HH, a.wks_visit_date) < '20' THEN
                         '18'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '20'
                          AND DATEPART(HH, a.wks_visit_date) < '22' THEN
                         '20'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '22'
                          AND DATEPART(HH, a.wks_visit_date) < '24' THEN
                         '22'
                 END,
                 ZD.area_code
    ) QEL
        ON QEL.times = timeData.times
        where ISNULL(GZ.area_code, '') <> ''
    ;
--AND GZ.area_code = QEL.area_code
--ORDER BY GZ.area_code;
";
            // A new mesModel is created for each call and disposed when the using block ends,
            // including when the query throws, so no connection state carries over between calls.
            using (var db = new mesModel())
            {
                // ToList runs before the return leaves the using block, so the rows are gathered
                // while db is still open. The second argument is null; the workshop value reaches
                // the server only inside the SQL text built above. If DynamicListFromSql returns
                // null, the ?. operator makes this method return null as well, so callers must be
                // ready for both null and an empty list.
                return db.DynamicListFromSql(sql, null)?.ToList<dynamic>();
            }
        }
    }
}
