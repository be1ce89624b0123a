/*
 * Holds a single string, Text, and raises PropertyChanged for it only when a new value differs
 * from the current one.
 */
using System.ComponentModel;


namespace GrapeCity.Installers.EvteVexWebInstaller.Threading
{
    public class ThreadSharedData : INotifyPropertyChanged
    {
        private string _text = "";
        public string Text
        {
            get { return _text; }
            set
            {
                // Setting the same string again, such as "a" over "a", raises no event.
                if (_text != value)
                {
                    _text = value;
                    NotifyPropertyChanged("Text");
                }
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            // When nothing is subscribed, the event is null and nothing is raised.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
