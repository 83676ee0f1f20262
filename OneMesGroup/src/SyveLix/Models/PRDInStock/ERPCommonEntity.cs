/*
 * Declares ERPCommonEntity as a class with no members of its own.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.SyveLix.Models.PRDInStock
{

    public class ERPCommonEntity
    {
    }

}
