/*
 * Declares an empty marker interface with no members, so it imposes nothing on implementers.
 */
using Apewer;
using Apewer.Source;
using System;
using System.Collections.Generic;

namespace One.MesGroup.Business
{

    public interface INccRecord
    {
    }

}
