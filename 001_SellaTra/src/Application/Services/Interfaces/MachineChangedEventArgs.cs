using SellaTra.Presentation.Models;

namespace SellaTra.Application.Services.Interfaces
{
    /// <summary>
    /// Payload of MachineChanged: the machine now selected, or null when the selection was cleared.
    /// </summary>
    public class MachineChangedEventArgs : EventArgs
    {
        public TBM? NewMachine { get; }

        public MachineChangedEventArgs(TBM? newMachine)
        {
            NewMachine = newMachine;
        }
    }
}
