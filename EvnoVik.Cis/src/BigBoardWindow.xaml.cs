/*
 * Shows the shared board view model on one chosen monitor, and lists the monitors as numbered
 * labels for picking one. The screen bounds are in device pixels, so they are divided by the main
 * window's DPI scale to get WPF units. Esc closes the window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using EvnoVik.Desktop.Core.Cis;

namespace EvnoVik.Cis;

/// <summary>Suure tabloo aken valitud ekraanil; Esc sulgeb.</summary>
public partial class BigBoardWindow : Window
{
    public BigBoardWindow(BigBoardViewModel board, System.Windows.Forms.Screen screen)
    {
        InitializeComponent();
        DataContext = board;
        // Aken läheb määratud ekraanile, täiesti sisse.
        WindowStartupLocation = WindowStartupLocation.Manual;
        // For example, a screen 3840 pixels wide with DpiScaleX 1.5 gives a Width of 2560 units.
        var scale = VisualTreeHelper.GetDpi(Application.Current.MainWindow);   // sama DPI mis peaaknal
        Left = screen.Bounds.Left / scale.DpiScaleX;
        Top = screen.Bounds.Top / scale.DpiScaleY;
        Width = screen.Bounds.Width / scale.DpiScaleX;
        Height = screen.Bounds.Height / scale.DpiScaleY;
        KeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape)
                Close();
        };
    }

    /// <summary>Ekraanivaliku sildid numbrite järjekorras.</summary>
    public static IReadOnlyList<(string Label, System.Windows.Forms.Screen Screen)> Screens() =>
        System.Windows.Forms.Screen.AllScreens
            .Select((s, i) => ($"{i + 1}: {s.Bounds.Width}×{s.Bounds.Height}{(s.Primary ? " (põhiekraan)" : "")}", s))
            .ToList();
}
