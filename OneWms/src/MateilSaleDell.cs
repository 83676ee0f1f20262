/*
 * Carries a sale record made of a key, a sale time string and a list of stockarr lines. Each line
 * has a batch, two quantities and unit identifiers, and both quantities pass through Round(6) on
 * every assignment.
 */
using Apewer;
using System;
using System.Collections.Generic;

namespace One.Wms
{
    [Serializable]
    public class MateilSaleDell
    {
        public MateilSaleDell()
        {
            // The list starts empty, so callers can add lines without a null check, although
            // assigning null later is still possible.
            list = new List<stockarr>();
        }

        public string key { get; set; } 

        public List<stockarr> list { get; set; }

        public string nccSaleTime { get; set; }

        public class stockarr { 
            private double _checkNumber;
            private double _castcheckNumber;

            public string key { get; set; }

            public string batchNo { get; set; }

            public double checkNumber
            {
                get { return _checkNumber; }
                // Rounding happens in the setter, so every read returns the rounded value and
                // never the raw input.
                set { _checkNumber = value.Round(6); }
            }

            public double castcheckNumber
            {
                get { return _castcheckNumber; }
                set { _castcheckNumber = value.Round(6); }
            }

            public string cunitid { get; set; }
            
            public string cunit { get; set; }

            public string castunit { get; set; }

            public string castunitid { get; set; }

            /// <summary>
            /// This is kept as a string, so it must be parsed before any arithmetic with the
            /// quantities.
            /// </summary>
            public string vchangerate { get; set; }

        } 
    }
}
