/*
 * Holds four settable user properties as a plain class with no attributes or logic.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesAuth
{

    public class df_user
    {
        /// <summary>
        /// IsActive is false until assigned.
        /// </summary>
        public bool IsActive { get; set; }

        public string nickname { get; set; }

        public string pwd { get; set; }

        public string username { get; set; }
    }

}
