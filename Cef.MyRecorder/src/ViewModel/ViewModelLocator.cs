/*
 * Sets SimpleIoc as the common service locator and registers the single-instance record view
 * model, which the SingleInstance property resolves on demand. The static Cleanup finds the
 * locator in the application resources under 'Locator', cleans up that view model and unregisters
 * it.
 */
namespace Cef.MyRecorder.ViewModel
{
    using GalaSoft.MvvmLight.Ioc;
    using CommonServiceLocator;

    public class ViewModelLocator
    {
        #region Constructors

        public ViewModelLocator()
        {
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<SingleInstanceRecordViewModel>();
        }

        #endregion

        #region SingleInstance

        public SingleInstanceRecordViewModel SingleInstance
        {
            get
            {
                return ServiceLocator.Current.GetInstance<SingleInstanceRecordViewModel>();
            }
        }

        #endregion

        #region Cleanup

        public static void Cleanup()
        {
            var locator = (ViewModelLocator)System.Windows.Application.Current.Resources["Locator"];
            locator.SingleInstance.Cleanup();
            SimpleIoc.Default.Unregister<SingleInstanceRecordViewModel>();
        }
        #endregion
    }
}
