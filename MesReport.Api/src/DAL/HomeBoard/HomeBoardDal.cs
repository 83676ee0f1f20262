/*
 * Builds and runs T-SQL batches for a production home board. It covers daily percentage metrics
 * (yield, string pass, once-forming pass, straight-through), hourly station output with remaining
 * targets, work order progress, work in process by next station and a power-grade breakdown. It
 * also saves and reads board snapshots and writes log rows. Each method formats its arguments into
 * one SQL string, passing text through Escape, opens its own mesModel context, runs the batch with
 * DynamicListFromSql and disposes the context before returning. The methods share no state and
 * need no call order. Batches that use # temp tables drop them first if present, so the same
 * connection session can run them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;

namespace Warehouse.DAL.HomeBoard
{
    /// <summary>
    /// Has no fields, so one instance can serve any number of calls, and each method works only
    /// from its arguments and the database. The metric methods take a day as text and compare it
    /// with DATEDIFF(DAY, ...) = 0, so any time of day in the argument selects the whole calendar
    /// day.
    /// </summary>
    public class HomeBoardDal
    {
        #region ★成品率
        /// <summary>
        /// ★成品率
        /// </summary>
        /// <param name="time">查询时间</param>
        /// <returns></returns>
        public dynamic GetFinishProductRate(string time, int workShopId)
        {
            // Yield for one day and workshop. The base is every module that passed an HEL or BZHEL
            // station that day, counted once. Modules with any defect count as failures unless
            // their only defect groups are the three rework groups excluded below.
            string sql = string.Format(@"--成品率
                            IF OBJECT_ID('tempdb..#serialInfo') IS NOT NULL
                                DROP TABLE #serialInfo;
                            SELECT a.serial_nbr,
                                   MAX(wks_visit_date) wks_visit_date
                            INTO #serialInfo
                            FROM mes_level2_iface.dbo.el a
                                LEFT JOIN mes_main.dbo.config_workstation b
                                    ON a.wks_id = b.wks_id
                            WHERE b.process_code IN ( 'HEL', 'BZHEL' )
	                              AND DATEDIFF(DAY, a.wks_visit_date, '{0}') = 0
                                  AND b.area_code = '{1}'
                            GROUP BY a.serial_nbr;

                            IF OBJECT_ID('tempdb..#defectInfo') IS NOT NULL
                                DROP TABLE #defectInfo;
                            SELECT a.serial_nbr,
                                   b.defect_type_id
                            INTO #defectInfo
                            FROM #serialInfo a
                                LEFT JOIN mes_main.dbo.defects b
                                    ON a.serial_nbr = b.serial_nbr
                            WHERE b.defect_type_id IS NOT NULL;

                            IF OBJECT_ID('tempdb..#defects') IS NOT NULL
                                DROP TABLE #defects;
                            SELECT DISTINCT
                                   aa.serial_nbr
                            INTO #defects
                            FROM
                            (
                                SELECT DISTINCT
                                       a.serial_nbr,
                                       ISNULL(b.defect_type_desc, '其它') AS defect_type_desc,
                                       ISNULL(c.defect_group_desc, '其它') AS defect_group_desc
                                FROM #defectInfo a
                                    LEFT JOIN mes_main.dbo.config_defect_type b
                                        ON a.defect_type_id = b.defect_type_id
                                    LEFT JOIN mes_main.dbo.config_defect_group c
                                        ON b.defect_group_id = c.defect_group_id
                            ) aa
                            WHERE aa.defect_group_desc NOT IN ( '叠层返修', '叠返修', '串返修' );

                            SELECT CASE
                                       WHEN
                                       (
                                           SELECT COUNT(a.serial_nbr) FROM #serialInfo a
                                       ) = 0 THEN
                                           0
                                       ELSE
                                           CONVERT(   DECIMAL(18, 2),
                                                           (1 -
                                                           (
                                                               SELECT COUNT(b.serial_nbr) FROM #defects b
                                                           ) / (
                                                           (
                                                               SELECT COUNT(a.serial_nbr) FROM #serialInfo a
                                                           ) * 1.0
                                                               )
                                                           ) * 100)
                                   END result;", Escape(time), workShopId);
            // A new context is opened for each call and disposed when the block ends, and the
            // single row is read inside the block, before disposal. Only the last SELECT of the
            // batch sends rows back, because the SELECT ... INTO steps fill temp tables.
            // #defectInfo keeps only serials with a defect record, because the IS NOT NULL test
            // drops the rows the LEFT JOIN left empty. A defect whose type or group is not found
            // falls back to '其它'. That is not one of the excluded groups, so it counts as a
            // failure.
            using (var db = new mesModel())
            {
                // The final SELECT has no FROM, so it always yields one row, and FirstOrDefault
                // gets that row with its 'result' column. Worked example: 200 serials in
                // #serialInfo and 14 in #defects give 1 - 14 / 200.0 = 0.93, times 100, stored as
                // DECIMAL(18, 2) 93.00. The * 1.0 makes the division decimal; with two integer
                // counts, 14 / 200 would be 0 and every day would show 100.00. With no serials the
                // CASE returns 0 instead of dividing by zero.
                return db.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }
        #endregion

        #region ★串合格率
        /// <summary>
        /// ★串合格率
        /// </summary>
        /// <param name="time">查询时间</param>
        /// <returns></returns>
        public dynamic GetStringRate(string time, int workShopId)
        {
            // String pass rate for the day's welding (M10) modules in one workshop. Only defects
            // in the '串返修' group count as failures. The rate uses the same formula and the same
            // zero guard as the yield rate above.
            string sql = string.Format(@"--串合格率
                            IF OBJECT_ID('tempdb..#weld') IS NOT NULL
                                DROP TABLE #weld;
                            SELECT a.serial_nbr,
                                   MAX(wks_visit_date) wks_visit_date
                            INTO #weld
                            FROM mes_main.dbo.trace_workstation_visit a
                                LEFT JOIN mes_main.dbo.config_workstation b
                                    ON a.wks_id = b.wks_id
                            WHERE b.process_code = 'M10'
                                  AND DATEDIFF(DAY, a.wks_visit_date, '{0}') = 0
                                  AND b.area_code = '{1}'
                            GROUP BY a.serial_nbr;

                            IF OBJECT_ID('tempdb..#defectWeld') IS NOT NULL
                                DROP TABLE #defectWeld;
                            SELECT a.serial_nbr,
                                   b.defect_type_id
                            INTO #defectWeld
                            FROM #weld a
                                LEFT JOIN mes_main.dbo.defects b
                                    ON a.serial_nbr = b.serial_nbr
                            WHERE b.defect_type_id IS NOT NULL;

                            IF OBJECT_ID('tempdb..#defects') IS NOT NULL
                                DROP TABLE #defects;
                            SELECT DISTINCT
                                   aa.serial_nbr
                            INTO #defects
                            FROM
                            (
                                SELECT DISTINCT
                                       a.serial_nbr,
                                       ISNULL(b.defect_type_desc, '其它') AS defect_type_desc,
                                       ISNULL(c.defect_group_desc, '其它') AS defect_group_desc
                                FROM #defectWeld a
                                    LEFT JOIN mes_main.dbo.config_defect_type b
                                        ON a.defect_type_id = b.defect_type_id
                                    LEFT JOIN mes_main.dbo.config_defect_group c
                                        ON b.defect_group_id = c.defect_group_id
                            ) aa
                            WHERE aa.defect_group_desc IN ( '串返修' );

                            SELECT CASE
                                       WHEN
                                       (
                                           SELECT COUNT(a.serial_nbr) FROM #weld a
                                       ) = 0 THEN
                                           0
                                       ELSE
                                           CONVERT(   DECIMAL(18, 2),
                                                      (1 -
                                                      (
                                                          SELECT COUNT(b.serial_nbr) FROM #defects b
                                                      ) / (
                                                      (
                                                          SELECT COUNT(a.serial_nbr) FROM #weld a
                                                      ) * 1.0
                                                          )
                                                      ) * 100
                                                  )
                                   END result;", Escape(time), workShopId);
            // #weld holds each serial once, with its latest M10 visit of the day in that workshop.
            // Serials without any defect record drop out of #defectWeld through the IS NOT NULL
            // test. Defects whose group is unknown become '其它' and so never match '串返修', which
            // means they do not lower this rate. The batch reuses the name #defects from the yield
            // query, and dropping it first lets both batches run on one session.
            using (var db = new mesModel())
            {
                // Returns the one row of the final SELECT with a 'result' column. Worked example:
                // 500 welded serials with 10 of them in #defects give 1 - 10 / 500.0 = 0.98,
                // reported as 98.00. With no welded serials the result is 0.
                return db.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }
        #endregion

        #region ★一次成型合格率
        /// <summary>
        /// ★一次成型合格率
        /// </summary>
        /// <param name="time">查询时间</param>
        /// <returns></returns>
        public dynamic GetOnceRate(string time, int workShopId)
        {
            // Once-forming pass rate for the day's welding (M10) modules, where the workshop comes
            // from the work order's area. A module fails only if it has a defect in the '叠层返修' or
            // '叠返修' groups.
            string sql = string.Format(@"
--一次成型率
IF OBJECT_ID('tempdb..#hjnum') IS NOT NULL
    DROP TABLE #hjnum;
SELECT DISTINCT
       serial_nbr
INTO #hjnum
FROM mes_main.dbo.trace_workstation_visit a
    LEFT JOIN mes_main.dbo.wo_mfg b
        ON a.schedule_nbr = b.workorder
    LEFT JOIN mes_main.dbo.config_workstation c
        ON a.wks_id = c.wks_id
WHERE c.process_code = 'M10'
      AND DATEDIFF(DAY, a.wks_visit_date, '{0}') = 0
      AND b.area_code = '{1}';

IF OBJECT_ID('tempdb..#hjoknum') IS NOT NULL
    DROP TABLE #hjoknum;
SELECT DISTINCT
       a.serial_nbr
INTO #hjoknum
FROM #hjnum a
    LEFT JOIN mes_main.dbo.defects b
        ON a.serial_nbr = b.serial_nbr
    LEFT JOIN mes_main.dbo.config_defect_type c
        ON b.defect_type_id = c.defect_type_id
    LEFT JOIN mes_main.dbo.config_defect_group d
        ON c.defect_group_id = d.defect_group_id
           AND d.defect_group_desc IN ( '叠层返修','叠返修' )
GROUP BY a.serial_nbr
HAVING COUNT(d.defect_group_desc) = 0;

SELECT CASE
           WHEN
           (
               SELECT COUNT(serial_nbr) FROM #hjnum
           ) = 0 THEN
               0
           ELSE
               CONVERT(FLOAT,
                       ROUND(   CONVERT(DECIMAL(18, 2),
                                (
                                    SELECT COUNT(serial_nbr) FROM #hjoknum
                                )
                                       ) /
                                (
                                    SELECT COUNT(serial_nbr) FROM #hjnum
                                ) * 100,
                                2,
                                1
                            )
                      )
       END result;
", Escape(time), workShopId);
            // #hjnum is a DISTINCT list of serials, with no latest-visit column. The defect-group
            // filter sits in the ON clause of the last join, not in WHERE. Other defects therefore
            // still keep their serial row but leave d.defect_group_desc NULL. COUNT skips NULLs,
            // so HAVING COUNT(...) = 0 keeps serials with no defect in the two groups, including
            // serials with no defect at all. Moving that filter into WHERE would drop defect-free
            // serials and change the rate.
            using (var db = new mesModel())
            {
                // The result is the OK share times 100, passed through ROUND(x, 2, 1) and then
                // turned into FLOAT, unlike the DECIMAL results of the other rate methods. The
                // non-zero third argument of ROUND truncates instead of rounding. Worked example:
                // 2 OK of 3 welded gives 2.00 / 3 * 100 = 66.666..., truncated to 66.66 rather
                // than 66.67, and 197 of 200 gives 98.5. With no welded serials the CASE returns
                // 0.
                return db.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }
        #endregion

        #region ★直通率
        /// <summary>
        /// ★直通率
        /// </summary>
        /// <param name="time">查询时间</param>
        /// <returns></returns>
        public dynamic GetStraightRate(string time, int workShopId)
        {
            // Straight-through rate. The base is modules cleaned (N50) that day in the workshop. A
            // module passes only if its status is 'G' and it has no QC visit and no defect record
            // at all. Example: 180 passes of 200 gives 90.00.
            string sql = string.Format(@"--直通率
IF OBJECT_ID('tempdb..#temp') IS NOT NULL
    DROP TABLE #temp;

SELECT a.serial_nbr,
       MAX(wks_visit_date) wks_visit_date
INTO #temp
FROM mes_main.dbo.trace_workstation_visit a
    LEFT JOIN mes_main.dbo.config_workstation b
        ON a.wks_id = b.wks_id
WHERE b.process_code = 'N50'
      AND DATEDIFF(DAY, a.wks_visit_date, '{0}') = 0
      AND b.area_code = '{1}'
GROUP BY a.serial_nbr;

SELECT CASE
           WHEN
           (
               SELECT COUNT(serial_nbr) FROM #temp
           ) = 0 THEN
               0
           ELSE
               CONVERT(   DECIMAL(18, 2),
                          COUNT(a.serial_nbr) * 100.00 /
                          (
                              SELECT COUNT(serial_nbr) FROM #temp
                          )
                      )
       END AS result
FROM mes_main.dbo.assembly_status a
    LEFT JOIN mes_main.dbo.qc_visit b
        ON a.serial_nbr = b.serial_nbr
    LEFT JOIN mes_main.dbo.defects c
        ON a.serial_nbr = c.serial_nbr
WHERE a.serial_status = 'G'
      AND b.serial_nbr IS NULL
      AND c.serial_nbr IS NULL
      AND a.serial_nbr IN
          (
              SELECT serial_nbr FROM #temp
          );", Escape(time), workShopId);
            // The outer SELECT uses COUNT with no GROUP BY, so it returns exactly one row even
            // when no module passes, and the CASE gives 0 only when #temp is empty. The LEFT JOINs
            // to qc_visit and defects, followed by the IS NULL tests, keep only serials with no
            // row in either table. The * 100.00 makes the division decimal, so the share is not
            // cut to an integer.
            using (var db = new mesModel())
            {
                // Returns that single row with its 'result' column. Worked example: 1 passing
                // module out of 3 cleaned gives 1 * 100.00 / 3 = 33.333..., stored as DECIMAL(18,
                // 2) 33.33.
                return db.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }
        #endregion

        #region ★工站产能
        /// <summary>
        /// ★工站产能
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public List<dynamic> StationCapacity(int areaCode, string time)
        {
            // Hourly output per station for one workshop and day, with a cumulative total and the
            // average hourly output still needed to reach the '目标产能' target. The target and the
            // averages in rule_setcapacity are read by their type text, so renaming those rows
            // changes every result here.
            string sql = string.Format(@"IF OBJECT_ID('tempdb..#chanliang') IS NOT NULL
    DROP TABLE #chanliang;
WITH timeData
AS (SELECT '7~8' AS times,
           '10.5' AS hjsurtime,
           '11.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '8~9' AS times,
           '9.5' AS hjsurtime,
           '10.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '9~10' AS times,
           '8.5' AS hjsurtime,
           '9.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '10~11' AS times,
           '7.5' AS hjsurtime,
           '8.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '11~12' AS times,
           '6.5' AS hjsurtime,
           '7.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '12~1' AS times,
           '5.5' AS hjsurtime,
           '6.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '1~2' AS times,
           '4.5' AS hjsurtime,
           '5.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '2~3' AS times,
           '3.5' AS hjsurtime,
           '4.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '3~4' AS times,
           '2.5' AS hjsurtime,
           '3.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '4~5' AS times,
           '1.5' AS hjsurtime,
           '2.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '5~6' AS times,
           '0.5' AS hjsurtime,
           '1.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa
    UNION ALL
    SELECT '6~7' AS times,
           '0' AS hjsurtime,
           '0.5' AS elsesurtime,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '焊接'
           ) AS hjavercapa,
           (
               SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '其他'
           ) AS elseavercapa)
--select * from timeData

SELECT ROW_NUMBER() OVER (ORDER BY CONVERT(DECIMAL(18, 6), timeData.hjsurtime) DESC) AS RowID,
       CASE
           WHEN ISNULL(GZ.area_code, '') <> '' THEN
               GZ.area_code
           ELSE
               ''
       END AS area_code,
       timeData.times,
       timeData.hjsurtime,
       timeData.elsesurtime,
       timeData.hjavercapa,
       timeData.elseavercapa,
       ISNULL(GZ.焊接, 0) AS '焊接',
       ISNULL(GZ.叠层, 0) AS '叠层',
       ISNULL(GZ.层压, 0) AS '层压',
       ISNULL(GZ.装框, 0) AS '装框',
       ISNULL(GZ.清洗, 0) AS '清洗'
INTO #chanliang
FROM timeData
    LEFT JOIN
    (
        SELECT CASE
                   WHEN DATEPART(HH, a.wks_visit_date) >= '7'
                        AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                       '7~8'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                        AND DATEPART(HH, a.wks_visit_date) < '9' THEN
                       '8~9'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '9'
                        AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                       '9~10'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                        AND DATEPART(HH, a.wks_visit_date) < '11' THEN
                       '10~11'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '11'
                        AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                       '11~12'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                        AND DATEPART(HH, a.wks_visit_date) < '13' THEN
                       '12~1'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '13'
                        AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                       '1~2'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                        AND DATEPART(HH, a.wks_visit_date) < '15' THEN
                       '2~3'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '15'
                        AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                       '3~4'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                        AND DATEPART(HH, a.wks_visit_date) < '17' THEN
                       '4~5'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '17'
                        AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                       '5~6'
                   WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                        AND DATEPART(HH, a.wks_visit_date) < '19' THEN
                       '6~7'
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
        WHERE b.area_code IN ( '{0}' )
              AND DATEDIFF(DAY, a.wks_visit_date, '{1}') = 0
        GROUP BY CASE
                     WHEN DATEPART(HH, a.wks_visit_date) >= '7'
                          AND DATEPART(HH, a.wks_visit_date) < '8' THEN
                         '7~8'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '8'
                          AND DATEPART(HH, a.wks_visit_date) < '9' THEN
                         '8~9'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '9'
                          AND DATEPART(HH, a.wks_visit_date) < '10' THEN
                         '9~10'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '10'
                          AND DATEPART(HH, a.wks_visit_date) < '11' THEN
                         '10~11'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '11'
                          AND DATEPART(HH, a.wks_visit_date) < '12' THEN
                         '11~12'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '12'
                          AND DATEPART(HH, a.wks_visit_date) < '13' THEN
                         '12~1'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '13'
                          AND DATEPART(HH, a.wks_visit_date) < '14' THEN
                         '1~2'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '14'
                          AND DATEPART(HH, a.wks_visit_date) < '15' THEN
                         '2~3'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '15'
                          AND DATEPART(HH, a.wks_visit_date) < '16' THEN
                         '3~4'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '16'
                          AND DATEPART(HH, a.wks_visit_date) < '17' THEN
                         '4~5'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '17'
                          AND DATEPART(HH, a.wks_visit_date) < '18' THEN
                         '5~6'
                     WHEN DATEPART(HH, a.wks_visit_date) >= '18'
                          AND DATEPART(HH, a.wks_visit_date) < '19' THEN
                         '6~7'
                 END,
                 b.area_code
    ) GZ
        ON GZ.times = timeData.times;

IF OBJECT_ID('tempdb..#sumchanliang') IS NOT NULL
    DROP TABLE #sumchanliang;

--逐行累加
SELECT a.RowID,
       SUM(b.焊接) AS 'sum焊接',
       SUM(b.叠层) AS 'sum叠层',
       SUM(b.层压) AS 'sum层压',
       SUM(b.装框) AS 'sum装框',
       SUM(b.清洗) AS 'sum清洗'
INTO #sumchanliang
FROM #chanliang AS a,
     #chanliang AS b
WHERE a.RowID >= b.RowID
GROUP BY a.RowID;

SELECT a.area_code,
       a.times,
       a.hjsurtime,
       a.elsesurtime,
       a.hjavercapa,
       a.elseavercapa,
       a.焊接,
       (
           SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
       ) - ISNULL(b.sum焊接, 0) AS '焊接剩余产量',
       CASE
           WHEN a.hjsurtime = '0' THEN
               0
           ELSE
               round(CONVERT(
                          FLOAT,
                          ROUND(
                                   CONVERT(
                                              DECIMAL(18, 6),
                                              (
                                                  SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
                                              ) - b.sum焊接
                                          ) / a.hjsurtime,
                                   0
                               )
                      ),
                    0,
                0)
       END AS '焊接剩余均产',
       a.叠层,
       CASE
           WHEN a.elsesurtime = '0' THEN
               0
           ELSE
               round(CONVERT(
                          FLOAT,
                          ROUND(
                                   CONVERT(
                                              DECIMAL(18, 6),
                                              (
                                                  SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
                                              ) - b.sum叠层
                                          ) / a.elsesurtime,
                                   0
                               )
                      ),
                    0,
                0)
       END AS '叠层剩余均产',
       a.层压,
       CASE
           WHEN a.elsesurtime = '0' THEN
               0
           ELSE
               round(CONVERT(
                          FLOAT,
                          ROUND(
                                   CONVERT(
                                              DECIMAL(18, 6),
                                              (
                                                  SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
                                              ) - b.sum层压
                                          ) / a.elsesurtime,
                                   0
                               )
                      ),
                    0,
                0)
       END AS '层压剩余均产',
       a.装框,
       CASE
           WHEN a.elsesurtime = '0' THEN
               0
           ELSE
               round(CONVERT(
                          FLOAT,
                          ROUND(
                                   CONVERT(
                                              DECIMAL(18, 6),
                                              (
                                                  SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
                                              ) - b.sum装框
                                          ) / a.elsesurtime,
                                   0
                               )
                      ),
                    0,
                0)
       END AS '装框剩余均产',
       a.清洗,
       CASE
           WHEN a.elsesurtime = '0' THEN
               0
           ELSE
               round(CONVERT(
                          FLOAT,
                          ROUND(
                                   CONVERT(
                                              DECIMAL(18, 6),
                                              (
                                                  SELECT value FROM [mes_main].[dbo].[rule_setcapacity] WHERE type = '目标产能'
                                              ) - b.sum清洗
                                          ) / a.elsesurtime,
                                   0
                               )
                      ),
                    0,
                0)
       END AS '清洗剩余均产',
       b.sum焊接,
       b.sum叠层,
       b.sum层压,
       b.sum装框,
       b.sum清洗
FROM #chanliang a
    LEFT JOIN #sumchanliang b
        ON a.RowID = b.RowID;", areaCode, Escape(time));
            // timeData lists twelve one-hour slots, 7~8 through 6~7, covering hours 7 to 18, each
            // with two remaining-hour divisors and two averages read from rule_setcapacity. RowID
            // orders slots by hjsurtime as DECIMAL, since as text '9.5' would sort above '10.5';
            // 7~8 becomes row 1 and 6~7 row 12. Visits before 7:00 or from 19:00 get a NULL slot
            // and join to nothing. The self-join on a.RowID >= b.RowID builds running totals, so
            // row 3 sums rows 1 to 3. Each scalar subquery on rule_setcapacity must find at most
            // one row, or SQL Server stops with an error.
            using (var db = new mesModel())
            {
                // Returns twelve rows, one per slot, since timeData drives the LEFT JOIN; slots
                // with no visits show 0 counts and an empty area_code. The remaining average is
                // (目标产能 target - running total) / divisor, rounded to a whole number. Worked
                // example: target 1200, welding total 330 through 9~10 and hjsurtime 8.5 give 870
                // / 8.5 = 102.35, shown as 102. The last slot has hjsurtime '0', so its welding
                // average is 0, while the other stations divide by elsesurtime, which is 0.5
                // there. Unlike the rate methods, areaCode fills {0} and time fills {1}.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        #region ★当前出产工单情况:状态信息（焊接/叠层/层压/装框/清洗/全检）
        /// <summary>
        /// ★当前出产工单情况:状态信息（焊接/叠层/层压/装框/清洗/全检）
        /// </summary>
        /// <param name="time">2018-11-26</param>
        /// <returns></returns>
        public List<dynamic> WorkOrderFinishProcess(string time)
        {
            // Work orders are those with any station visit on the given day, regardless of
            // workshop. For each one, the query counts serials that already have a pallet number,
            // next to the planned quantity.
            string sql = string.Format(@"
IF OBJECT_ID('tempdb..#workorder') IS NOT NULL
    DROP TABLE #workorder;
SELECT distinct b.workorder
into #workorder
          FROM
          (
              SELECT DISTINCT
                     serial_nbr
              FROM mes_main.dbo.trace_workstation_visit
              WHERE DATEDIFF(DAY, wks_visit_date, '{0}') = 0
          ) a
              LEFT JOIN mes_main.dbo.assembly_status b
                  ON a.serial_nbr = b.serial_nbr
                  
SELECT a.workorder,
       b.plan_qty,
       COUNT(a.serial_nbr) sumnumber
FROM mes_main.dbo.assembly_status a
    LEFT JOIN mes_main.dbo.wo_mfg b
        ON a.workorder = b.workorder
WHERE b.workorder IN
      (
          select * from #workorder
      )
      AND a.pallet_nbr IS NOT NULL
GROUP BY a.workorder,
         b.plan_qty;", Escape(time));
            // #workorder takes the work order of every serial with a visit on the given day, from
            // any workshop. A serial with no assembly_status row adds a NULL, which the later IN
            // never matches. The count then covers all serials of those work orders that have a
            // pallet number, not only the ones seen that day.
            using (var db = new mesModel())
            {
                // Returns one row per work order with at least one palletized serial; a work order
                // whose serials all lack a pallet number is left out rather than shown with 0.
                // Worked example: plan_qty 1000 with 640 palletized serials gives sumnumber 640,
                // so the board can show 640 of 1000.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        #region ★工站瞬时产能
        /// <summary>
        /// ★工站瞬时产能
        /// </summary>
        /// <param name="areaCode"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public List<dynamic> StationInWork(int areaCode, string time)
        {
            // Work in process by next station. Every work order from the day's list is used, and
            // only modules whose work order belongs to this area are counted.
            string sql = string.Format(@"IF OBJECT_ID('tempdb..#goingnum') IS NOT NULL
    DROP TABLE #goingnum;
     
     IF OBJECT_ID('tempdb..#zaizhiworkorder') IS NOT NULL
    DROP TABLE #zaizhiworkorder;
    declare @workorder  nvarchar(40)--one工单
    SELECT  DISTINCT
                         b.workorder
                  into #zaizhiworkorder
                  FROM
                  (
                      SELECT DISTINCT
                             serial_nbr
                      FROM mes_main.dbo.trace_workstation_visit
                      WHERE DATEDIFF(DAY, wks_visit_date, '{0}') = 0
                  ) a
                      LEFT JOIN mes_main.dbo.assembly_status b
                          ON a.serial_nbr = b.serial_nbr
    set @workorder = (select TOP 1 workorder from #zaizhiworkorder)
SELECT  COUNT(zzsl.serial_nbr) AS going_nbr,
       zzsl.ZZZD,
       zzsl.area_code,
       zzsl.workorder
INTO #goingnum
FROM
(
    SELECT a.serial_nbr,
           MAX(a.wks_visit_date) AS wks_visit_date,
           MAX(g.process_code) AS ZZZD,
           b.area_code,
           f.workorder
    FROM
    (
        SELECT serial_nbr,
               MAX(wks_visit_date) AS wks_visit_date
        FROM mes_main.dbo.trace_workstation_visit
        GROUP BY serial_nbr
    ) a
        LEFT JOIN mes_main.dbo.trace_workstation_visit h
            ON a.serial_nbr = h.serial_nbr
               AND a.wks_visit_date = h.wks_visit_date
        --left join [mes_main].[dbo].[df_shift_type] time
        -- on a.shift_type=time.shift_type
        LEFT JOIN mes_main.dbo.assembly_status e
            ON a.serial_nbr = e.serial_nbr
        LEFT JOIN mes_main.dbo.config_products c
            ON e.product_code = c.product_code
        LEFT JOIN mes_main.dbo.config_workstation b
            ON h.wks_id = b.wks_id
        LEFT JOIN mes_main.dbo.config_process d
            ON c.process_group_id = d.process_group_id
               AND e.process_code = d.process_code
        LEFT JOIN mes_main.dbo.config_process g
            ON c.process_group_id = g.process_group_id
               AND g.process_idx - 1 = d.process_idx
        LEFT JOIN mes_main.dbo.wo_mfg f
            ON f.workorder = e.workorder
    WHERE 1 = 1
          AND f.workorder IN
              (
                  select workorder from #zaizhiworkorder
              )
          AND f.area_code = '{1}'
    GROUP BY a.serial_nbr,
             b.area_code,
             f.workorder
) zzsl
GROUP BY zzsl.ZZZD,
         zzsl.area_code,
         zzsl.workorder;

SELECT  area_code,
       workorder,
       SUM(   CASE
                  WHEN ZZZD = 'M10' THEN
                      going_nbr
                  ELSE
                      0
              END
          ) '焊接',
       SUM(   CASE
                  WHEN ZZZD = 'M15' THEN
                      going_nbr
                  ELSE
                      0
              END
          ) '叠层',
       SUM(   CASE
                  WHEN ZZZD = 'N30' THEN
                      going_nbr
                  ELSE
                      0
              END
          ) '层压',
       SUM(   CASE
                  WHEN ZZZD = 'M45' THEN
                      going_nbr
                  ELSE
                      0
              END
          ) '装框',
       SUM(   CASE
                  WHEN ZZZD = 'N50' THEN
                      going_nbr
                  ELSE
                      0
              END
          ) '清洗'
FROM #goingnum
--where ZZZD in ('M10','M15','N30','M45','N50')
GROUP BY area_code,
         workorder
ORDER BY workorder;
", Escape(time), areaCode);
            // Time fills {0} and areaCode fills {1}. For each serial the batch takes its latest
            // visit over all history, not just that day, and the workstation of that visit gives
            // area_code. The next process, ZZZD, is the config_process row of the product's group
            // whose process_idx is one more than that of the serial's current process_code. Worked
            // example: a current step at index 3 makes ZZZD the code at index 4, and if that code
            // is N30 the serial counts under 层压. A serial at the last step has no next row, so its
            // ZZZD stays NULL.
            using (var db = new mesModel())
            {
                // Returns rows grouped by area_code and work order and sorted by work order, with
                // five counts for the next stations M10, M15, N30, M45 and N50. Serials whose next
                // station is another code, or NULL, still form groups in #goingnum but add 0 to
                // every column, so such a group shows as a row of zeros. The filter uses the work
                // order's area, while the area_code column shows the area of the last visit's
                // workstation, so the two can differ.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        #region ★电描图（对比工单目标功率）
        /// <summary>
        /// ★电描图（对比工单目标功率）
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public List<dynamic> PowerTrend(string time)
        {
            // Power-grade distribution for modules IV-tested on the given day, by area and line. A
            // pmax outside its work order's grade band gets grade 0.
            string sql = string.Format(@"DECLARE @time NVARCHAR(32);
SET @time = N'{0}';

WITH tmp
AS (SELECT a.serial_nbr,
           b.pmax,
           CASE
               WHEN b.pmax >= d.lower_power
                    AND b.pmax < d.upper_power THEN
                   d.power_grade
               ELSE
                   0
           END power_grade,
           e.area_code,
           e.line_id
    FROM [mes_main].[dbo].[assembly_status] a
        LEFT JOIN [mes_level2_iface].[dbo].[iv] b
            ON a.serial_nbr = b.serial_nbr
        LEFT JOIN mes_main.dbo.config_workstation e
            ON b.wks_id = e.wks_id
        LEFT JOIN mes_main.dbo.wo_mfg c
            ON a.workorder = c.workorder
        LEFT JOIN mes_main.dbo.config_power d
            ON c.power_grade_group_id = d.power_grade_group_id
    WHERE e.area_code IS NOT NULL
          AND DATEDIFF(DAY, b.wks_visit_date, @time) = 0),
     tmptotal
AS (SELECT e.area_code,
           COUNT(a.serial_nbr) totalqty
    FROM [mes_main].[dbo].[assembly_status] a
        LEFT JOIN [mes_level2_iface].[dbo].[iv] b
            ON a.serial_nbr = b.serial_nbr
        LEFT JOIN mes_main.dbo.config_workstation e
            ON b.wks_id = e.wks_id
    WHERE e.area_code IS NOT NULL
          AND DATEDIFF(DAY, b.wks_visit_date, @time) = 0
    GROUP BY e.area_code),
     tmppower
AS (SELECT a.area_code,
           a.power_grade,
           COUNT(a.serial_nbr) powerqty
    FROM
    (
        SELECT tmp.area_code,
               tmp.serial_nbr,
               MAX(tmp.power_grade) power_grade
        FROM tmp
        GROUP BY serial_nbr,
                 area_code
    ) a
    GROUP BY a.area_code,
             a.power_grade)
SELECT a.area_code,
       a.line_id,
       a.power_grade,
       COUNT(a.serial_nbr) qty,
       CAST(ROUND(CAST(c.powerqty AS FLOAT) / b.totalqty * 100, 4, 1) AS DECIMAL(6, 3)) rate
FROM
(
    SELECT tmp.area_code,
           tmp.line_id,
           tmp.serial_nbr,
           MAX(tmp.power_grade) power_grade
    FROM tmp
    GROUP BY serial_nbr,
             area_code,
             line_id
) a
    LEFT JOIN tmptotal b
        ON a.area_code = b.area_code
    LEFT JOIN tmppower c
        ON a.area_code = c.area_code
           AND a.power_grade = c.power_grade
GROUP BY a.power_grade,
         a.area_code,
         a.line_id,
         b.totalqty,
         c.powerqty
ORDER BY a.area_code,
         a.line_id;", Escape(time));
            // tmp joins each serial's IV rows for the day to every config_power row of its work
            // order's grade group, which gives one row per grade. Only the band with lower_power
            // <= pmax < upper_power carries its grade, and the rest carry 0. MAX(power_grade) per
            // serial then keeps the matching grade when grades are positive, or 0 when pmax fits
            // no band. tmptotal counts IV rows per area, so a module tested twice that day adds
            // two to the base.
            using (var db = new mesModel())
            {
                // Returns one row per area, line and grade, with qty counted per line and rows
                // sorted by area and line. The rate is area-wide: the grade's count in the whole
                // area over the area total, times 100, truncated at four places by ROUND(x, 4, 1)
                // and cast to DECIMAL(6, 3). Worked example: an area total of 300 with 45 modules
                // of grade 5, 30 on one line and 15 on another, gives two rows with qty 30 and 15,
                // both with rate 15.000.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        /// <summary>
        /// 新增首页看板数据
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        public int AddHomeBoard(Warehouse.Models.mesModel.HomeBoard model)
        {
            // The context is created outside the try, so an error while creating it is not caught
            // here and reaches the caller. Errors from building or running the INSERT are caught
            // below, and the using block disposes the context on either path.
            using (var db = new mesModel())
            {
                // Any failure, including a CreateTime that SQL Server cannot read as a datetime,
                // is caught, and the method returns 0 instead of throwing.
                try
                {
                    // All four values go through Escape and sit inside quoted literals, three of
                    // them N'' Unicode literals. CreateTime is placed as its Convert.ToString text
                    // inside a plain quoted literal, so that text has to be in a form SQL Server
                    // can read as a datetime. The column comments give the target types.
                    string sql = string.Format(@"
                        INSERT INTO mes_main.dbo.HomeBoard
                        (
                            WorkShop,
                            CreateTime,
                            Type,
                            Value
                        )
                        VALUES
                        (   N'{0}',       -- WorkShop - nvarchar(50)
                            '{1}', -- CreateTime - datetime
                            N'{2}',       -- Type - nvarchar(50)
                            N'{3}'        -- Value - nvarchar(max)
                            )", Escape(model.WorkShop), Escape(model.CreateTime), Escape(model.Type), Escape(model.Value));
                    // The INSERT selects nothing back. The value returned is result.Count, the
                    // number of rows in the list DynamicListFromSql gives, not a rows-affected
                    // count from the INSERT.
                    var result = db.DynamicListFromSql(sql, null).ToList();
                    return result.Count;
                }
                catch (Exception)
                {
                    // The exception object is not kept, so the caller only sees 0, and nothing is
                    // written to HomeBoardLog from this path.
                    return 0;
                }

            }
        }

        #region ★查询保存的数据
        /// <summary>
        /// 查询保存的数据
        /// </summary>
        /// <param name="time">查询时间</param>
        /// <param name="workShopId">车间ID</param>
        /// <returns></returns>
        public List<dynamic> GetSaveData(string time, int workShopId)
        {
            // WorkShop is compared as text with the numeric workshop id. This returns every
            // snapshot saved on the same calendar day as the given time.
            string sql = string.Format(@"SELECT * FROM mes_main.dbo.HomeBoard WHERE WorkShop = '{0}' AND DATEDIFF(DAY, CreateTime, '{1}') = 0", workShopId, Escape(time));
            // workShopId fills {0} and time fills {1}, the reverse of the argument order. The
            // DATEDIFF test matches every snapshot from midnight to midnight of the time's day, so
            // a time of 15:00 still returns a row saved at 08:00.
            using (var db = new mesModel())
            {
                // Returns every column of each matching HomeBoard row. With no snapshot for that
                // day and workshop the list is empty, not null.
                return db.DynamicListFromSql(sql, null).ToList();
            }
        }
        #endregion

        #region ★获取目标产量
        /// <summary>
        /// ★获取目标产量
        /// </summary>
        /// <returns></returns>
        public dynamic GetTarget()
        {
            // This reads the row with id 1, not a row chosen by type.
            string sql = "SELECT value FROM mes_main.dbo.rule_setcapacity WHERE id = 1";
            // StationCapacity reads its target from the '目标产能' row by type, while this method
            // reads id 1, so the two agree only when that row has id 1.
            using (var db = new mesModel())
            {
                // Returns the first row, with a 'value' column, or null when no row has id 1.
                return db.DynamicListFromSql(sql, null).FirstOrDefault();
            }
        }
        #endregion

        /// <summary>
        /// 插入日志
        /// </summary>
        /// <param name="model"></param>
        public void InsertLog(Warehouse.Models.HomeBoard.AddHomeBoardLogModel model)
        {
            // CreateTime comes from the database server clock, not the caller's.
            string sql = @"INSERT INTO mes_main.dbo.HomeBoardLog
(
    CreateTime,
    Type,
    Param,
    Message
)
VALUES
(   GETDATE(), -- CreateTime - datetime
    N'" + Escape(model.Type) + @"',       -- Type - nvarchar(50)
    N'" + Escape(model.Param) + @"',       -- Param - nvarchar(200)
    N'" + Escape(model.Message) + @"'        -- Message - nvarchar(max)
    )";
            // Unlike AddHomeBoard, nothing here catches a failure, so an error in the INSERT
            // reaches the caller.
            using (var db = new mesModel())
            {
                // The list is not used; the call is made only to run the INSERT, with Type, Param
                // and Message placed through Escape into N'' literals.
                var result = db.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// Doubles every single quote so a value can sit inside a T-SQL string literal such as
        /// '{0}' or N'{0}'. A null value becomes an empty string, because Convert.ToString returns
        /// that for null.
        /// </summary>
        private static string Escape(object value)
        {
            // Only single quotes are changed, so the result fits only inside a quoted literal: a'b
            // becomes a''b, which SQL Server reads back as a'b. The int ids formatted into the SQL
            // do not pass through here.
            return Convert.ToString(value).Replace("'", "''");
        }
    }
}
