/*
 * Holds the app-wide OpenGray flag as an observable property; setting OpenGray raises change
 * notification, but writing the public _OpenGray field directly does not.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System.Windows;
using accelerlib;
using accelerlib.NetService;
using accelerlib.NetService.Enum;
using Serilog;

namespace welrario.MVVM
{
    public class AppGlobalSettingViewModel : ObservableObject
    {
        public bool _OpenGray =  false;
        public bool OpenGray
        {
            get { return _OpenGray; }
            set
            {
                SetProperty(ref _OpenGray, value);
            }
        }
    }
}
