using System.ComponentModel;

namespace SolraVio.Models.MusicInfo
{
    /// <summary>
    /// Base of the music-info models: raises PropertyChanged, from whatever thread sets the value.
    /// </summary>
    public abstract class NotifyingModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
