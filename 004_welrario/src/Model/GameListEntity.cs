/*
 * Holds one paged game list for binding: a thread-safe observable collection of OPGameInfo that
 * raises PropertyChanged when replaced, plus the current page number and a more-pages flag.
 */
using accelerlib.NetService.Model;
using CommunityToolkit.Mvvm.ComponentModel;
using welrario.UI.UIExtsion;

namespace welrario.Model
{
    public class GameListEntity : ObservableObject
    {

        private ConcurrentObservableCollection<OPGameInfo> _OPGameInfoSource = new ConcurrentObservableCollection<OPGameInfo>();

        public ConcurrentObservableCollection<OPGameInfo> OPGameInfoSource
        {
            set { SetProperty(ref _OPGameInfoSource, value); }
            get { return _OPGameInfoSource; }
        }

        public int CurrentPage { get; set; }

        /// <summary>
        /// Defaults to true, so a new instance reports that further pages are available.
        /// </summary>
        public bool IsNext { get; set; } = true;
    }
}
