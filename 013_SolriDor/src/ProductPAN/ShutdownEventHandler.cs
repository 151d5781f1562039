/*
 * Delegate signature for shutdown handlers, which receive a progress string rather than event
 * arguments.
 */
using System;

namespace SolriDor.ProductPAN
{
    public delegate void ShutdownEventHandler(String progress);
}
