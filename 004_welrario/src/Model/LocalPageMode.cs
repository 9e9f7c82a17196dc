/*
 * Bindable wrapper around the games on the current page; replacing CurrentPageSource raises
 * PropertyChanged through SetProperty, while edits inside the collection notify through
 * ObservableCollection itself.
 */
using accelerlib.NetService.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace welrario.Model
{
    public class LocalPageMode : ObservableObject
    {
        private ObservableCollection<OPGameInfo> _CurrentPageSource = new ObservableCollection<OPGameInfo>();

        public ObservableCollection<OPGameInfo> CurrentPageSource
        {
            set { SetProperty(ref _CurrentPageSource, value); }
            get { return _CurrentPageSource; }
        }
    }
}
