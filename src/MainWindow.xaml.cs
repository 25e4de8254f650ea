using System.Windows;
using System.Windows.Input;
using TheDarknessLauncher.ViewModels;

namespace TheDarknessLauncher;

public partial class MainWindow : Window
{
    private readonly MainViewModel _viewModel = new();

    public MainWindow()
    {
        InitializeComponent();
        DataContext = _viewModel;
    }

    // Preview events reach the window before any control, so a bind capture sees every key and
    // click; handled ones do not press the focused button as well.
    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_viewModel.HandleCaptureKey(e.Key))
            e.Handled = true;
    }

    private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (_viewModel.HandleCaptureMouse(e.ChangedButton))
            e.Handled = true;
    }
}
