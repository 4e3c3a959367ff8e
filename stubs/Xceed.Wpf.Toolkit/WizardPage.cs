// Замена страницы мастера WizardPage из Xceed WPF Toolkit.
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Страница мастера: заголовок, описание, содержимое и доступность кнопок Далее и Финиш
    /// </summary>
    public class WizardPage : ContentControl
    {
        public static readonly DependencyProperty NextPageProperty = DependencyProperty.Register(
            "NextPage", typeof(WizardPage), typeof(WizardPage), new PropertyMetadata(null, (d, e) => ((WizardPage)d).UpdateWizard()));

        private bool? _canSelectNextPage;
        private bool? _canFinish;

        public string Title { get; set; }
        public string Description { get; set; }
        public WizardPageType PageType { get; set; }

        /// <summary>
        /// Страница после этой; если не задана, следующая по порядку
        /// </summary>
        public WizardPage NextPage
        {
            get { return (WizardPage)GetValue(NextPageProperty); }
            set { SetValue(NextPageProperty, value); }
        }

        /// <summary>
        /// False запрещает кнопку Далее, не заданное значение её разрешает
        /// </summary>
        public bool? CanSelectNextPage
        {
            get { return _canSelectNextPage; }
            set { _canSelectNextPage = value; UpdateWizard(); }
        }

        /// <summary>
        /// Кнопка Финиш разрешена только при True
        /// </summary>
        public bool? CanFinish
        {
            get { return _canFinish; }
            set { _canFinish = value; UpdateWizard(); }
        }

        private void UpdateWizard()
        {
            (Parent as Wizard)?.UpdateView();
        }
    }
}
