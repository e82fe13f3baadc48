using System.Windows;

namespace EvnoVik.Cis;

public partial class App : System.Windows.Application
{
}
