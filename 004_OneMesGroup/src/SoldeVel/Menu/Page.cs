using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.SoldeVel.Menu
{

    public class Page
    {
    }

}
