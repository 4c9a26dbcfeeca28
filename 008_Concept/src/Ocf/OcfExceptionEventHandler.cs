/*
 * Defines the callback signature for reporting an exception wrapped in EventArgs<Exception>.
 */
using System;
using Concept.Utils;

namespace Concept.Ocf
{
    public delegate void OcfExceptionEventHandler(object sender , EventArgs<Exception> e);
}
