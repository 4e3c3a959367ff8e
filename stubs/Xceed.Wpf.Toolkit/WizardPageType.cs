// Замена перечисления WizardPageType из Xceed WPF Toolkit.
namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// Вид страницы мастера
    /// </summary>
    public enum WizardPageType
    {
        Exterior,
        Interior
    }
}
