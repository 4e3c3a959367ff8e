// Замена мастера Wizard из Xceed WPF Toolkit: страницы по одной, кнопки Назад, Далее, Финиш, Отмена и Помощь.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit.Core;

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Мастер: показывает текущую страницу из своих элементов и переходит между страницами по кнопкам
    /// </summary>
    public class Wizard : ItemsControl
    {
        public static readonly DependencyProperty BackButtonContentProperty = DependencyProperty.Register("BackButtonContent", typeof(object), typeof(Wizard));
        public static readonly DependencyProperty NextButtonContentProperty = DependencyProperty.Register("NextButtonContent", typeof(object), typeof(Wizard));
        public static readonly DependencyProperty FinishButtonContentProperty = DependencyProperty.Register("FinishButtonContent", typeof(object), typeof(Wizard));
        public static readonly DependencyProperty CancelButtonContentProperty = DependencyProperty.Register("CancelButtonContent", typeof(object), typeof(Wizard));
        public static readonly DependencyProperty HelpButtonContentProperty = DependencyProperty.Register("HelpButtonContent", typeof(object), typeof(Wizard));

        /// <summary>
        /// Показанные ранее страницы, для кнопки Назад
        /// </summary>
        private readonly Stack<WizardPage> _history = new Stack<WizardPage>();
        private WizardPage _currentPage;
        private ContentPresenter _page;
        private TextBlock _title;
        private TextBlock _description;
        private Button _back;
        private Button _next;
        private Button _finish;

        static Wizard()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(Wizard), new FrameworkPropertyMetadata(typeof(Wizard)));
        }

        /// <summary>
        /// Перед переходом на следующую страницу; отмена оставляет текущую
        /// </summary>
        public event CancelRoutedEventHandler Next;
        /// <summary>
        /// Xceed's Wizard also has Previous, Cancel and PageChanged events, which are absent here.
        /// </summary>
        public event CancelRoutedEventHandler Finish;
        public event RoutedEventHandler Help;

        public object BackButtonContent { get { return GetValue(BackButtonContentProperty); } set { SetValue(BackButtonContentProperty, value); } }
        public object NextButtonContent { get { return GetValue(NextButtonContentProperty); } set { SetValue(NextButtonContentProperty, value); } }
        public object FinishButtonContent { get { return GetValue(FinishButtonContentProperty); } set { SetValue(FinishButtonContentProperty, value); } }
        public object CancelButtonContent { get { return GetValue(CancelButtonContentProperty); } set { SetValue(CancelButtonContentProperty, value); } }
        public object HelpButtonContent { get { return GetValue(HelpButtonContentProperty); } set { SetValue(HelpButtonContentProperty, value); } }

        /// <summary>
        /// Показанная страница; сначала первая
        /// </summary>
        public WizardPage CurrentPage
        {
            get { return _currentPage; }
            // Only the wizard sets CurrentPage here, whereas in Xceed it is a public dependency
            // property that callers can set.
            private set { _currentPage = value; UpdateView(); }
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (_currentPage == null && Items.Count > 0)
            {
                CurrentPage = Items[0] as WizardPage;
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _page = (ContentPresenter)GetTemplateChild("PART_Page");
            _title = (TextBlock)GetTemplateChild("PART_Title");
            _description = (TextBlock)GetTemplateChild("PART_Description");
            _back = (Button)GetTemplateChild("PART_BackButton");
            _next = (Button)GetTemplateChild("PART_NextButton");
            _finish = (Button)GetTemplateChild("PART_FinishButton");
            _back.Click += (s, e) => CurrentPage = _history.Pop();
            _next.Click += (s, e) => GoNext();
            // Finish only raises the event; Xceed, unless the event is cancelled, also closes the
            // window when FinishButtonClosesWindow is true, its default. The Cancel button below
            // closes the window without the Cancel event that Xceed raises first.
            _finish.Click += (s, e) => Finish?.Invoke(this, new CancelRoutedEventArgs());
            ((Button)GetTemplateChild("PART_CancelButton")).Click += (s, e) => Window.GetWindow(this)?.Close();
            ((Button)GetTemplateChild("PART_HelpButton")).Click += (s, e) => Help?.Invoke(this, new RoutedEventArgs());
            UpdateView();
        }

        /// <summary>
        /// Страница задаётся после события Next, так как его обработчик может сменить NextPage
        /// </summary>
        private void GoNext()
        {
            var args = new CancelRoutedEventArgs();
            Next?.Invoke(this, args);
            WizardPage next = NextPageOf(CurrentPage);
            if (args.Cancel || next == null)
            {
                return;
            }
            _history.Push(CurrentPage);
            CurrentPage = next;
        }

        private WizardPage NextPageOf(WizardPage page)
        {
            if (page == null || page.NextPage != null)
            {
                return page?.NextPage;
            }
            int index = Items.IndexOf(page);
            return index + 1 < Items.Count ? Items[index + 1] as WizardPage : null;
        }

        /// <summary>
        /// Показывает текущую страницу с её заголовком и разрешает кнопки по её состоянию
        /// </summary>
        internal void UpdateView()
        {
            if (_page == null)
            {
                return;
            }
            WizardPage page = CurrentPage;
            _page.Content = page;
            _title.Text = page?.Title;
            _description.Text = page?.Description;
            _back.IsEnabled = _history.Count > 0;
            _next.IsEnabled = page != null && page.CanSelectNextPage != false && NextPageOf(page) != null;
            _finish.IsEnabled = page != null && page.CanFinish == true;
        }
    }
}
