using System.Reactive.Concurrency;
using System.Windows;
using ReactiveUI;

namespace PelteVio
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // ReactiveUI alone knows no dispatcher, so what it hands to its main thread is sent to the
            // UI thread here, before the main window is made.
            RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher);
            base.OnStartup(e);
        }
    }
}
