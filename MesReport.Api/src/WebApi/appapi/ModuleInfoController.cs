/*
 * Exposes HTTP POST endpoints that read fields from a dynamic request body, pass them to one
 * shared ModuleInfoDal, and return the result as JSON. Query actions return the DAL's list as it
 * comes back. The write actions either pass the submitted object straight through or first set
 * fixed status, time, visit and station fields on it, then reply "success". Release also needs a
 * final-grade lookup to return at least one row before it writes anything.
 */
using Apewer.AspNetBridge;
using System;
using System.Collections.Generic;
using Warehouse.DAL.AppDal;

namespace Warehouse.WebApi.appapi
{
    public class ModuleInfoController : ApiController
    {
        private readonly NLog.ILogger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Created with each controller instance and used by every action below.
        /// </summary>
        ModuleInfoDal DT = new ModuleInfoDal();

        [Route("api/ModuleInfo/ModuleInfo"), HttpPost]
        public IHttpActionResult ModuleInfo(dynamic para)
        {
            String module = para.module;
            List<Object> result = DT.ModuleInfo(module);
            return Json(result);
        }

        [Route("api/ModuleInfoTwo/ModuleInfoTwo"), HttpPost]
        public IHttpActionResult ModuleInfoTwo(dynamic para)
        {
            String module = para.module;
            List<Object> result = DT.ModuleInfoTwo(module);
            return Json(result);
        }

        [Route("api/ModuleInfo/IvElInfo"), HttpPost]
        public IHttpActionResult IvElInfo(dynamic para)
        {
            // The body key here is "serial", not "module", even though the local is named module.
            String module = para.serial;
            List<Object> result = DT.IvElInfo(module);
            return Json(result);
        }

        [Route("api/holds/holds"), HttpPost]
        public IHttpActionResult holds(dynamic para)
        {
            // The module comes from the nested holdInfo object, and that whole object is what gets
            // passed to the DAL.
            String module = para.holdInfo.module;
            dynamic holdInfo = para.holdInfo;
            // These fields are set on the server side rather than taken from the request, so the
            // DAL always receives these values for a hold.
            holdInfo.serial_status = "H";
            // DateTime.Now is the server's local time, not UTC.
            holdInfo.create_time = DateTime.Now;
            holdInfo.visit_type = "H";
            holdInfo.operators = "";
            holdInfo.wks_id = "QC";
            DT.holds(module, holdInfo);
            return Json(new DataContent<string>("success"));
        }

        [Route("api/searchBigBad/searchBigBad"), HttpPost]
        public IHttpActionResult searchBigBad()
        {
            List<Object> result = DT.searchBigBad();
            return Json(result);
        }

        [Route("api/searchSmallBad/searchSmallBad"), HttpPost]
        public IHttpActionResult searchSmallBad(dynamic para)
        {
            // The body key is "BigBad", which selects the sub-list for one top-level entry.
            String module = para.BigBad;
            List<Object> result = DT.searchSmallBad(module);
            return Json(result);
        }

        [Route("api/addBadnesss/addBadnesss"), HttpPost]
        public IHttpActionResult addBadnesss(dynamic para)
        {
            dynamic defectInfo = para.defectInfo;
            // Passed on exactly as submitted; no fields are added here, unlike holds and release.
            DT.addBadnesss(defectInfo);
            return Json(new DataContent<string>("success"));
        }

        [Route("api/QCrecord/QCrecord"), HttpPost]
        public IHttpActionResult QCrecord(dynamic para)
        {
            String module = para.module;
            List<Object> result = DT.QCrecord(module);
            return Json(result);
        }

        [Route("api/DefectRecord/DefectRecord"), HttpPost]
        public IHttpActionResult DefectRecord(dynamic para)
        {
            String module = para.module;
            List<Object> result = DT.DefectRecord(module);
            return Json(result);
        }

        [Route("api/exteriorGrade/exteriorGrade"), HttpPost]
        public IHttpActionResult exteriorGrade(dynamic para)
        {
            String module = para.module;
            List<Object> result = DT.ExteriorGrade(module);
            return Json(result);
        }

            [Route("api/release/release"), HttpPost]
        public IHttpActionResult release(dynamic para)
        {
            String module = para.releaseInfo.module;
            dynamic releaseInfo = para.releaseInfo;
            releaseInfo.serial_status = "G";
            releaseInfo.create_time = DateTime.Now;
            releaseInfo.visit_type = "RL";
            releaseInfo.operators = "";
            releaseInfo.wks_id = "QC";
            // The client-sent grade is used together with the module to look up the final grade.
            String grade = releaseInfo.exteriorGrade;


            List<dynamic> finalgrade = DT.JudgeFinalGrade(module, grade);   //判断最终等级，为finalGrade赋值
            // An empty lookup returns a fail message naming the module, and Release is not called.
            if (finalgrade.Count == 0)
            {
                return Json(new DataMessage<string, string>("fail", "组件" + module + "未找到最终等级"));
            }

            // Only the first row is used; any further rows are ignored.
            releaseInfo.finalGrade = finalgrade[0].final_grade;

            DT.Release(module, releaseInfo);
            return Json(new DataContent<string>("success"));
        }
    }
}
