/*
 * Event arguments that carry one GameFlowInfo traffic snapshot to handlers. Only the constructor
 * sets that snapshot.
 */
using accservice.AcceleService.Model;
using System;

namespace accservice.AcceleService.Controller
{
    public class GameFlowEventArgs : EventArgs
    {
        public accservice.AcceleService.Model.GameFlowInfo GameFlowInfo { get; private set; }

        public GameFlowEventArgs(GameFlowInfo info)
        {
            GameFlowInfo = info;
        }
    }
}
