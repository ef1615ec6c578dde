/*
 * Declares the delegate signature used to signal that a browser is ready.
 */
using System;

namespace JalvoRio.PowerPointAdaptee
{
    public delegate void BrowserReadyHandler(object sender, EventArgs e);
}
