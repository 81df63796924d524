/*
 * Registers a data service and three view models with SimpleIoc once, in the static constructor,
 * and exposes the view models as instance properties for XAML binding. The service locator is
 * pointed at SimpleIoc.Default first, so every getter resolves through that one container.
 */
using System.Windows;
using CommonServiceLocator;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Torbetor.Design;
using Torbetor.Model;

namespace Torbetor.ViewModel
{
    public class ViewModelLocator
    {
        #region Constructor

        public ViewModelLocator()
        {
        }

        static ViewModelLocator()
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // In the designer, DesignDataService is registered as IDataService; at run time,
            // DataService is.
            if (ViewModelBase.IsInDesignModeStatic)
            {
                SimpleIoc.Default.Register<IDataService, DesignDataService>();
            }
            else
            {
                SimpleIoc.Default.Register<IDataService, DataService>();
            }


            // Each view model type is registered, and any of its constructor dependencies are
            // resolved from the container when it is first requested.
            SimpleIoc.Default.Register<MainViewModel>();            
            SimpleIoc.Default.Register<NewProgramViewModel>();
            SimpleIoc.Default.Register<PrgKeySetViewModel>();
        }

        #endregion
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic",
           Justification = "This non-static member is needed for data binding purposes.")]
        public MainViewModel Main
        {
            get
            {
                // SimpleIoc returns the same default instance on each unkeyed request, so every
                // binding to Main shares one view model.
                return ServiceLocator.Current.GetInstance<MainViewModel>();
            }
        }

        public NewProgramViewModel NewProgramWnd
        {
            get
            {
                return ServiceLocator.Current.GetInstance<NewProgramViewModel>();
            }
        }


        public PrgKeySetViewModel PrgKeySetWnd
        {
            get
            {
                return ServiceLocator.Current.GetInstance<PrgKeySetViewModel>();
            }
        }

        public static void Cleanup()
        {
        }
    }
}
