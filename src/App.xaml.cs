/*
 * Starts the app by loading its XAML, then showing a new AppShell as the main page.
 */
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;


namespace ObsaLia {
    public partial class App : Microsoft.Maui.Controls.Application {
        public App() {
            InitializeComponent();
            // Built after InitializeComponent, so the shell can use resources declared in the
            // app's XAML.
            MainPage = new AppShell();
        }
    }

}
