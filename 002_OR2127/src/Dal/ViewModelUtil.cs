/*
 * Base class that gives view models one shared helper for raising INotifyPropertyChanged events.
 */
using System.ComponentModel;

namespace OR2127.Dal
{
    public class ViewModelUtil : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void RaisePropertyChanged(string propertyName)
        {
            // Does nothing when the name is null or no handler is subscribed.
            if (propertyName != null && PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
    
}
