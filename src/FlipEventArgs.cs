using System;
using System.Collections.Generic;

namespace Lic3Conf
{
    /// <summary>
    /// Collects the clios in which a borrowed licence's server is looked for.
    /// </summary>
    public class ClioCollectorEventArgs : EventArgs
    {
        public List<Lic3Lib.Clio> Items = new List<Lic3Lib.Clio>();
    }

    public class TriggeredSelfDestructionEventArgs : EventArgs
    {
        public Lic3Lib.ConfirmCompletedStatus reasonConfirm;
    }
}
