/*
 * Helpers for welding-machine OEE data. They list machine records for a shift and list configs,
 * and they store a strip capacity per device code. SetProperties copies each config's capacity
 * onto the machine record with the matching code.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesReport.Device
{
    public class OeeWelding
    {

        public static OeeWeldingMachine[] ListOeeWeldingMachine(OeeShift shift = null)
        {
            // Without a shift, the current one from OeeShift.Now() is used.
            if (shift == null)
                shift = OeeShift.Now();
            var list = new List<OeeWeldingMachine>();
            using (var client = new Accessor())
            {
                var records = client.QueryOeeWeldingMachine(shift);
                list.Capacity = records.Length;
                // Machines whose name contains either listed text are dropped from the result.
                foreach (var item in records)
                    if (!item.Name.Contains("沃特维") && !item.Name.Contains("光远划片机"))
                        list.Add(item);
            }
            return list.ToArray();
        }



        public static OeeWeldingConfig[] ListOeeWeldingConfig()
        {
            using (var accessor = new Accessor())
            {
                return accessor.List<OeeWeldingConfig>(1);
            }
        }



        public static string SetOeeWeldingCapacity(string code, long value)
        {
            // Codes are lowercased so that stored configs and lookups use one case. An empty code
            // returns a message string instead of writing anything.
            code = code.Lower();
            if (code.IsEmpty())
                return "未指定设备编码。";

            using (var accessor = new Accessor())
            {
                // Acts as an upsert: a missing config is inserted with this capacity, and an
                // existing one has only its capacity updated.
                var config = accessor.GetOeeWeldingConfig(code);
                if (config == null)
                {
                    config = new OeeWeldingConfig();
                    config.Code = code;
                    config.StripCapacity = value;
                    return accessor.Insert(config);
                }
                else
                {
                    config.StripCapacity = value;
                    return accessor.Update(config);
                }
            }
        }



        /// <summary>
        /// Codes on both sides are compared in lower case, and the first matching config wins. Null
        /// inputs or entries are skipped, and records with no match keep their StripCapacity.
        /// </summary>
        public static void SetProperties(IEnumerable<OeeWeldingMachine> records, IEnumerable<OeeWeldingConfig> config)
        {
            if (records == null || config == null)   return;
            foreach (var record in records)
            {
                if (record == null || record.Code.IsEmpty()) continue ;
                var code = record.Code.Lower();
                foreach (var c in config)
                {
                    if (c == null) continue ;
                    var cod = c.Code.Lower();
                    if (code != cod) continue ;
                    record.StripCapacity = c.StripCapacity;
                    break;
                }
            }
        }


    }
}
