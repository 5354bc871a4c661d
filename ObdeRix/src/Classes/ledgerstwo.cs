/*
 * Keeps a list of ClientBet entries in an observable collection, which reports item additions and
 * removals.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace ObdeRix.Classes
{
    class ledgerstwo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public ledgerstwo()
        {
            // Starts empty, so callers can add bets without first checking for null.
            Ledgersdetail = new ObservableCollection<ClientBet>();

        }
        public ObservableCollection<ClientBet> Ledgersdetail { get; set; }
    }
}
