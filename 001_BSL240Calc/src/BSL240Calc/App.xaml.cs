/*
 * Sets the thread's UI culture from command-line arguments before creating and running the WPF
 * application, so windows and culture-selected resources loaded later use it.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;

namespace BSL240Calc.BSL240Calc
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
    }

	/// <summary>
	/// Логика взаимодействия для App.xaml
	/// </summary>
	public partial class App : Application
	{

		[STAThread]
		public static void Main(string[] args)
		{
			Regex ruRegex = new Regex("-ru", RegexOptions.IgnoreCase);
			Regex enRegex = new Regex("-en", RegexOptions.IgnoreCase);

			if (args.Length == 0)
			{
				Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru");
			}
			else
			{
				// IsMatch searches anywhere in an argument and ignores case, so the last argument
				// containing "-en" or "-ru" wins; if none matches, the thread keeps its default
				// culture.
				for (int i = 0; i < args.Length; i++)
				{
					if (enRegex.IsMatch(args[i]))
						Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("en-US");
					else if (ruRegex.IsMatch(args[i]))
						Thread.CurrentThread.CurrentUICulture = CultureInfo.GetCultureInfo("ru");
				}
			}

			App app = new App();
			app.InitializeComponent();
			app.Run();
		}

		[System.Diagnostics.DebuggerNonUserCode]
		public void InitializeComponent()
		{
			this.StartupUri = new System.Uri("BSL240Calc/Window1.xaml", System.UriKind.Relative);
		}
	}
}
