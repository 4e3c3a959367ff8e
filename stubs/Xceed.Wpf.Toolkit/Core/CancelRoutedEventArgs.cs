// Замена событий с отменой из Xceed WPF Toolkit (Xceed.Wpf.Toolkit.Core).
using System.Windows;

namespace Xceed.Wpf.Toolkit.Core
{
    public delegate void CancelRoutedEventHandler(object sender, CancelRoutedEventArgs e);

    /// <summary>
    /// Данные события, которое обработчик может отменить
    /// </summary>
    public class CancelRoutedEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }
    }
}
