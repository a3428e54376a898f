/*
 * Event arguments carrying no data, plus a matching handler delegate.
 */
using System;

namespace Galdelin.Valroren.Pro.Core.Models
{
    public class ChangeOfflineModeArgs : EventArgs
    {
    }

    public delegate void ChangeOfflineModeHandler(object sender, ChangeOfflineModeArgs e);
}
