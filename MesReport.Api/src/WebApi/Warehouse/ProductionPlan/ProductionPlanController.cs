/*
 * Records day-shift and night-shift production plans and looks up a month's plans for both shifts.
 * Each insert action takes the posted array, appends the caller's user id cookie and the current
 * time, and hands the array to the data layer. The search action runs the day and night month
 * queries and returns both lists in one response.
 */
using Apewer;
using Apewer.AspNetBridge;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using Warehouse.DAL.ProductionPlan;

// ReSharper disable all InconsistentNaming

namespace Warehouse.WebApi.Warehouse.ProductionPlan
{
    [RoutePrefix("api/ProductionPlan")]
    public class ProductionPlanController : ApiController
    {
        /// <summary>
        /// A new data-layer instance is created for each controller instance and shared by all
        /// three actions.
        /// </summary>
        ProductionPlanDal DT = new ProductionPlanDal();

        [Route("DayProductionPlan"), HttpPost]
        public IHttpActionResult DayProductionPlan(dynamic para)
        {
            dynamic dayMonth = para.dayMonth;

            DateTime dat = DateTime.Now;
            // The data layer receives the posted items followed by the user id and then the
            // timestamp, in that order.
            dayMonth.Add(Request.Cookies["userid"]);
            // The timestamp is formatted with the server's current culture.
            dayMonth.Add(dat.ToString());

            DT.InsertDayProductionPlan(dayMonth);

            return Json(new DataContent<string>("success"));
        }


        [Route("NightProductionPlan"), HttpPost]
        public IHttpActionResult NightProductionPlan(dynamic para)
        {
            dynamic nightMonth = para.nightMonth;

            DateTime dat = DateTime.Now;
            // The user id and timestamp are appended in the same order as in the day-shift action.
            nightMonth.Add(Request.Cookies["userid"]);
            nightMonth.Add(dat.ToString());
            DT.InsertNightProductionPlan(nightMonth);

            return Json(new DataContent<string>("success"));
        }


        [Route("SearchMonthPlan"), HttpPost]/// 查询该月的详细生产计划
        public IHttpActionResult SearchMonthPlan(dynamic para)
        {
            dynamic dayInfo = para.dayInfo;
            string Daydev = dayInfo.workshop;
            string Dayyear = dayInfo.year;
            string Daymonth = dayInfo.month;

            // When no night criteria are posted, the night query reuses the day workshop, year and
            // month.
            dynamic nightInfo = para.nightInfo ?? para.dayInfo;

            string Nightdev = nightInfo.workshop;
            string Nightyear = nightInfo.year;
            string Nightmonth = nightInfo.month;

            var dayListMonth = DT.SearchDayMonthPlan(Daydev, Dayyear, Daymonth); ;

            var nightListMonth = DT.SearchNightMonthPlan(Nightdev, Nightyear, Nightmonth);

            // The day list goes in the first slot and the night list in the second.
            return Json(new DayNight<List<object>, List<object>>(dayListMonth, nightListMonth));
        }
    }
}
