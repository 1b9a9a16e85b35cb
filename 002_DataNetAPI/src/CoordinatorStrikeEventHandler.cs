using System;

namespace DataNetAPI
{
    /// <summary>
    /// Reports a strike at the coordinator.
    /// </summary>
    public delegate void CoordinatorStrikeEventHandler(object sender, EventArgs e);
}
