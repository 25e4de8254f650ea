using System.Windows;

namespace TheDarknessLauncher;

public partial class App : Application
{
}
