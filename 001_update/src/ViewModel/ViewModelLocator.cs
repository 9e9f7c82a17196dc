/*
 * Wires MvvmLight's SimpleIoc in as the service locator and serves the one MainViewModel.
 * Initialize must run before Main is read. Register with true creates the view model at once, and
 * Main returns that same instance each time.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;

namespace update.ViewModel
{
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
        }

        public static void Initialize()
        {
            DispatcherHelper.Initialize();

            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<MainViewModel>(true);
        }

        public static MainViewModel Main
        {
            get
            {
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
