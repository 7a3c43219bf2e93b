/*
 * Starts the WPF application by showing a splash image, then creating the App, loading its markup
 * and running it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace WPF_Smart
{
    class StartUp
    {
        [STAThread]
        public static void Main()
        {
            System.Windows.SplashScreen splash = new System.Windows.SplashScreen("Icons/UpdateLogin/Splashscreen.png");
            // Passing true closes the splash on its own once the application has loaded.
            splash.Show(true);
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
