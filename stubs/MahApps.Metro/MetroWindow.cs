// Stand-in for MahApps.Metro (not served by the package registry): a plain WPF window.
using System.Windows;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Stand-in for the styled window of MahApps.Metro: a plain WPF window.
    /// </summary>
    public class MetroWindow : Window
    {
    }
}
