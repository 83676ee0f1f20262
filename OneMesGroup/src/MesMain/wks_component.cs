/*
 * Declares an empty public class with no members or behaviour.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesMain
{

    public class wks_component
    {
    }

}
