/*
 * Fetches pallet and container records for detain, release, shipment and time-range lookups, and
 * runs the matching insert statements. Every method follows one pattern: it asks OBAspotCheckDal
 * for the SQL text, then runs that text through a freshly created mesModel with DynamicListFromSql
 * and returns the rows as a list of objects. No state is shared between calls, so the methods need
 * no particular call order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Models;
using Warehouse.Models.mesModel;

namespace Warehouse.DAL.OBAdetain
{
    /// <summary>
    /// The class has no fields, so an instance can be created per request and its methods called
    /// independently or concurrently.
    /// </summary>
    public class OBAdetainDal
    {
        public List<object> WaitPallet()
        {
            // Each call opens its own context, and the using block disposes it on return, so no
            // connection outlives a single query.
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                // The SQL text comes entirely from OBAspotCheckDal; this class neither builds nor
                // checks it.
                string sql=ob.WaitPalletSql();
                // The null second argument passes no separate parameters, so any filter value must
                // already be inside the SQL string. ToList materialises the rows while m is still
                // open; returning the lazy sequence would leave it to be enumerated after the
                // context is disposed.
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> HoldPallet()
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.HoldPalletSql();
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        
        /// <summary>
        /// All three filters reach PalletDetainSql unchanged and in the same order; null or empty
        /// values are not checked here.
        /// </summary>
        public List<object> PallerDetain(string PalletLOT, String ContainerLOT, String Status)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.PalletDetainSql(PalletLOT,ContainerLOT,Status);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> IfContainer(String PalletLOT, String ContainerLOT)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.IfContainerSql(PalletLOT, ContainerLOT);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> IfShipment(String PalletLOT, String ContainerLOT)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.IfShipmentSql(PalletLOT, ContainerLOT);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// BeginTime and EndTime stay strings and are not parsed, so their expected format is
        /// whatever PalletReleaseSql writes into the query.
        /// </summary>
        public List<object> PallerRelease(String PalletLOT, String ContainerLOT, String BeginTime, String EndTime)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.PalletReleaseSql(PalletLOT,ContainerLOT,BeginTime,EndTime);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// As in PallerRelease, the time bounds are passed through unvalidated, and an empty result
        /// comes back as an empty list rather than null.
        /// </summary>
        public List<object> SearchTime(String BeginTime, String EndTime)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.SearchTimeSql(BeginTime,EndTime);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> DetainPallet(String item)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.DetainPalletSql(item);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> ReleasePallet(String pallet)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.ReleasePalletSql(pallet);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> searchInfo(String item)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.searchInfoSql(item);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> searchAmount(String item)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.searchAmountSql(item);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        public List<object> searchAmountRel(String item)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.searchAmountRelSql(item);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// The insert runs through the same row-returning call, so the returned list holds whatever
        /// rows the generated statement yields, possibly none.
        /// </summary>
        public List<object> InsertIntoPallet(List<object> info)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.InsertIntoPalletSql(info);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
        /// <summary>
        /// Like InsertIntoPallet, the info list goes straight to the SQL builder without
        /// inspection.
        /// </summary>
        public List<object> InsertIntoPalletRel(List<object> info)
        {
            using (var m = new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.InsertIntoPalletRelSql(info);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }

        public List<object> ContainerRel(string ContainerLot)
        {
            using (var m = new mesModel())
            {

                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.ContainerRelSql(ContainerLot);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }

        /// <summary>
        /// This follows the same pattern, with the container number handed unchanged to
        /// DetainContainernoSql.
        /// </summary>
        public List<object> DetainContainerno(string Containerno)
        {
            using (var m =new mesModel())
            {
                OBAspotCheckDal ob = new OBAspotCheckDal();
                string sql = ob.DetainContainernoSql(Containerno);
                return m.DynamicListFromSql(sql, null).ToList();
            }
        }
    }
}
