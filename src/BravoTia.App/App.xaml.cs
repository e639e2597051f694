/*
 * Starts the application by creating and showing MainWindow after the base startup has run.
 */
using System.Windows;

namespace BravoTia.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        MainWindow = new MainWindow();
        MainWindow.Show();
    }
}
