/*
 * Supplies dashboard lamination data as dynamic rows from raw SQL: each laminator's latest run
 * state, the five newest equipment alarms, and per-workstation output for the current shift. Each
 * method runs its statement through a fresh mesModel and copies the rows into a list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;


namespace Warehouse.DAL.DashBoardDal
{
    public class DashboardDal
    {
        public List<object> GetStationStatus()
        {
            // ROW_NUMBER restarts per EquipmentCode, newest first with id breaking CreateTime
            // ties, so rownum 1 keeps one latest row per machine; statuses 1, 2 and 5 become 1,
            // all others 0.
            string strSql = @"select * from (
                  select EquipmentCode, CreateTime, 
                  case when Status in (1,2,5) then 1 else 0 end as Status,
                  ROW_NUMBER() over (partition by EquipmentCode order by CreateTime desc,id desc) as rownum
                  from [EAPinformation].[dbo].LaminatorHistoryData
                  ) as h where h.rownum = 1";

            using (var dao = new mesModel())
            {
                var srStatus = dao.DynamicListFromSql(strSql, null);
                return srStatus.ToList();
            }
        }

        public List<object> GetStationAlarmLog()
        {
            // Takes the newest five by ID. The left join keeps alarms with no AlarmCode row, which
            // get a null Name. Style 120 formats the time as yyyy-mm-dd hh:mi:ss.
            string strSql = @"select top 5 a.EquipmentCode, b.Name, CONVERT(varchar, a.AlarmTime, 120 ) as AlarmTime
              from [EAPinformation].[dbo].[EquipmentAlarm] a
              left join EAPinformation.dbo.AlarmCode b
              on a.AlarmCode = b.Code
              order by ID desc";

            using (var dao = new mesModel())
            {
                var stationLog = dao.DynamicListFromSql(strSql, null);
                return stationLog.ToList();
            }
        }

        public List<object> Lamination_Shifty_Yield()
        {
            // Builds today's shift windows, with next-day shifts ending tomorrow, and picks the
            // one containing now. If none does, the next-day shift is moved back a day. With a
            // 20:00 to 08:00 shift at 02:00, today's window misses, so yesterday 20:00 to today
            // 08:00 is used. With no next-day shift the bounds stay null and no rows return.
            string strSql = @"	
	declare @timecount  int --时间行数
	declare @bt  nvarchar(40)--开始时间
	declare @et  nvarchar(40) --结束时间
	SELECT @timecount=COUNT(shift_type)
	FROM [mes_main].[dbo].[df_shift_type]
	
  if object_id('tempdb..#time') is not null  
  drop table #time
		--时间表
		SELECT convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.shift_time) bt
		,case
		when a.is_nextday = 1 then convert(datetime,CONVERT(varchar(100), GETDATE()+1, 23)+ ' '+a.end_time)
		else convert(datetime,CONVERT(varchar(100), GETDATE(), 23)+ ' '+a.end_time)
		end et
		,a.is_nextday
		into #time
		FROM [mes_main].[dbo].[df_shift_type] a  
		
	--判断时间
	select @timecount = COUNT(bt) from #time where GETDATE() between bt and et
	
	if @timecount=0
	begin
		select @bt=dateadd(day,-1,bt),@et=dateadd(day,-1,et) from #time where is_nextday = 1
	end
	else
	begin
		select @bt=bt,@et=et from #time where GETDATE() between bt and et
	end

	--select @bt,@et

	select A.wks_id,B.wks_desc,COUNT(A.serial_nbr) AS QTY from mes_main.dbo.trace_workstation_visit a
	left join mes_main.dbo.config_workstation b
	on a.wks_id = b.wks_id 
	where b.process_code = 'N30' AND A.wks_visit_date >= @bt AND A.wks_visit_date <=@et
	GROUP BY A.wks_id,B.wks_desc";

            using (var dao = new mesModel())
            {
                var productivity = dao.DynamicListFromSql(strSql, null);
                return productivity.ToList();
            }
        }
    }
}
