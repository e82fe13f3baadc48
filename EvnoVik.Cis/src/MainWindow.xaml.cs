/*
 * Hosts the CIS view model: it builds the model with a factory that makes an HTTP client per
 * server and a favourite store per competition, and restores the last server address and theme
 * from files under local app data. A dispatcher timer polls RefreshCommand once a second. The
 * window opens and closes a BigBoardWindow when the board view model asks, keeps at most one open,
 * and mirrors its state in IsOpen. When Competition changes, the address is saved and an update
 * check runs once for each distinct server.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Threading;
using EvnoVik.Desktop.Core.Api;
using EvnoVik.Desktop.Core.Cis;
using EvnoVik.Desktop.Core.Localization;

namespace EvnoVik.Cis;

/// <summary>Aken ainult kuvab: loogika on <see cref="CisViewModel"/>-s; täisekraan nupu ja F11-ga.</summary>
public partial class MainWindow : Window
{
    #region Teema

    /// <summary>
    /// Any merged dictionary whose source contains "Theme/Cis" is removed before the new one is
    /// added, so only one theme is merged at a time. Dictionaries without a Source count as no
    /// match. The button label names the theme it would switch to.
    /// </summary>
    private void ApplyTheme(bool dark)
    {
        _dark = dark;
        var merged = Application.Current.Resources.MergedDictionaries;
        var old = merged.FirstOrDefault(d => d.Source?.OriginalString.Contains("Theme/Cis", StringComparison.OrdinalIgnoreCase) ?? false);
        if (old != null)
            merged.Remove(old);
        merged.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/EvnoVik.Cis;component/Theme/" + (dark ? "CisDark.xaml" : "CisLight.xaml")) });
        ThemeButton.Content = Loc.T(dark ? "Light" : "Dark");
    }

    /// <summary>Hele/tume teema vahetus; valik jääb meelde.</summary>
    private void OnTheme(object sender, RoutedEventArgs e)
    {
        ApplyTheme(!_dark);
        // An IOException is ignored, so a failed write only means the choice is not kept for the
        // next start.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ThemePath)!);
            File.WriteAllText(ThemePath, _dark ? "dark" : "light");
        }
        catch (IOException) { }
    }

    #endregion

    #region Värskendus

    private async Task CheckUpdateAsync(string server)
    {
        // _updateAsked is set before the await, so a second call for the same server made while
        // the first is waiting returns at once. An empty address is never checked.
        if (server.Length == 0 || server == _updateAsked)
            return;
        _updateAsked = server;
        var newer = await AppUpdates.NewerAsync(server, "cis", "obtaRix CIS", AppUpdates.CurrentVersion(typeof(MainWindow).Assembly));
        // The bar is shown only when NewerAsync returns a value.
        if (newer is { } n)
        {
            UpdateText.Text = n.Message + " ";
            UpdateLink.NavigateUri = new Uri(n.Url);
            UpdateBar.Visibility = Visibility.Visible;
        }
    }

    private void OnOpenUpdate(object sender, RequestNavigateEventArgs e)
    {
        // The link opens through the shell in the default handler, and Handled stops the hyperlink
        // from navigating on its own.
        Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        e.Handled = true;
    }

    #endregion

    /// <summary>Viimane serveriaadress jääb masinas meelde ja täidetakse kastis eelnevalt.</summary>
    private static readonly string ServerPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvnoVik", "Cis", "server.txt");

    /// <summary>Viimane valitud teema.</summary>
    private static readonly string ThemePath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EvnoVik", "Cis", "theme.txt");

    private readonly CisViewModel _vm;
    private readonly DispatcherTimer _timer = new() { Interval = TimeSpan.FromSeconds(1) };
    /// <summary>
    /// Dark is only the starting value; the constructor applies the saved theme right away.
    /// </summary>
    private bool _dark = true;
    private string? _updateAsked;

    public MainWindow()
    {
        // Keel enne InitializeComponent-i, et sildid saaksid kohe õige keele.
        Loc.Instance.UseStore(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "obtaRix", "cis-language.txt"), Loc.Estonian);
        InitializeComponent();
        // Dark unless the file exists and its trimmed text is exactly "light", so a missing file
        // or any other text gives dark.
        ApplyTheme(File.Exists(ThemePath) ? File.ReadAllText(ThemePath).Trim() != "light" : true);

        // Each server string gets a new HttpClient with a 15-second timeout, and the base address
        // comes from ServerAddress.Parse.
        _vm = new CisViewModel(server => new CisClient(new HttpClient
        {
            BaseAddress = ServerAddress.Parse(server),
            Timeout = TimeSpan.FromSeconds(15)
        }), competition => new FileFavouriteStore(competition));
        _vm.ServerUrl = LastServer();
        DataContext = _vm;
        foreach (var (label, _) in BigBoardWindow.Screens())
            _vm.Board.Monitors.Add(label);
        // Vaikimisi viimane ekraan.
        _vm.Board.Monitor = _vm.Board.Monitors.LastOrDefault() ?? string.Empty;
        // The board is captured by the handlers below; it is null whenever no board window is
        // open.
        BigBoardWindow? board = null;
        _vm.Board.OpenRequested += (_, _) =>
        {
            // Closing runs the old window's Closed handler, which sets board to null before the
            // new window is assigned.
            board?.Close();
            // If the chosen label no longer matches any screen, the default tuple has a null
            // Screen and the last screen is used.
            var target = BigBoardWindow.Screens().FirstOrDefault(s => s.Label == _vm.Board.Monitor).Screen ?? System.Windows.Forms.Screen.AllScreens.Last();
            board = new BigBoardWindow(_vm.Board, target);
            board.Closed += (_, _) => { _vm.Board.IsOpen = false; board = null; };
            board.Show();
            _vm.Board.IsOpen = true;
            // Activate brings focus back to the main window after Show.
            Activate();
        };
        _vm.Board.CloseRequested += (_, _) => board?.Close();
        // Peaakna sulgemisel suletakse ka tabloo.
        Closed += (_, _) => board?.Close();
        // Ticks are skipped while RefreshCommand cannot execute.
        _timer.Tick += async (_, _) => { if (_vm.RefreshCommand.CanExecute(null)) await _vm.RefreshCommand.ExecuteAsync(); };
        Loaded += async (_, _) =>
        {
            // Salvestatud aadressiga ühendutakse kohe; värskendus iga sekund.
            if (_vm.ServerUrl.Length > 0)
                await _vm.ConnectCommand.ExecuteAsync();
            // The timer starts only after the first connect attempt has finished.
            _timer.Start();
            await CheckUpdateAsync(_vm.ServerUrl.Trim());
        };
        // Aadress jäetakse meelde alles pärast edukat ühendust.
        _vm.PropertyChanged += (_, e) =>
        {
            // A change of Competition is treated as a successful connection.
            if (e.PropertyName == nameof(_vm.Competition))
            {
                Remember(_vm.ServerUrl);
                _ = CheckUpdateAsync(_vm.ServerUrl.Trim());
            }
        };
    }

    private static string LastServer()
    {
        // The per-user file is tried first, then server.txt next to the executable. The first
        // trimmed, non-blank content wins, and an empty string comes back if there is none.
        foreach (var path in new[] { ServerPath, Path.Combine(AppContext.BaseDirectory, "server.txt") })
        {
            try
            {
                if (File.Exists(path) && File.ReadAllText(path).Trim() is { Length: > 0 } server)
                    return server;
            }
            catch (IOException) { }
        }
        return string.Empty;
    }

    private static void Remember(string server)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ServerPath)!);
            File.WriteAllText(ServerPath, server.Trim());
        }
        catch (IOException) { }
    }

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Esc acts only in full screen, because WindowStyle None is what marks that state here.
        if (e.Key == Key.F11)
            ToggleFullScreen();
        else if (e.Key == Key.Escape && WindowStyle == WindowStyle.None)
            ToggleFullScreen();   // Esc lülitab täisekraanilt välja.
    }

    private void OnFullScreen(object sender, RoutedEventArgs e) => ToggleFullScreen();

    /// <summary>Akna olek enne täisekraani.</summary>
    private WindowState _before = WindowState.Maximized;

    private void ToggleFullScreen()
    {
        if (WindowStyle == WindowStyle.None)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;
            ResizeMode = ResizeMode.CanResize;
                WindowState = _before;
        }
        else
        {
            _before = WindowState;
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            // Going through Normal forces a fresh maximize, so the borderless window covers the
            // whole screen even when it was already maximized.
            WindowState = WindowState.Normal;
            WindowState = WindowState.Maximized;
        }
    }
}

/// <summary>Tõlkesilt XAML-is: <c>Text="{cis:Tr Tekst}"</c> — tekst tuleb <see cref="Loc"/> tabelist
/// ja uueneb keele vahetamisel.</summary>
[System.Windows.Markup.MarkupExtensionReturnType(typeof(object))]
public sealed class TrExtension(string text) : System.Windows.Markup.MarkupExtension
{
    private readonly string _text = text;

    /// <summary>
    /// The binding source is Loc.Revision, so every revision change re-runs the converter, which
    /// looks up _text in the current language.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new System.Windows.Data.Binding(nameof(Loc.Revision))
        {
            Source = Loc.Instance,
            Mode = System.Windows.Data.BindingMode.OneWay,
            Converter = TrConverter.Instance,
            ConverterParameter = _text
        }.ProvideValue(serviceProvider);
}

public sealed class TrConverter : System.Windows.Data.IValueConverter
{
    public static TrConverter Instance { get; } = new();

    /// <summary>
    /// The bound value is ignored; only the parameter text is translated.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        Loc.T(parameter as string ?? string.Empty);

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) =>
        throw new NotSupportedException();
}
