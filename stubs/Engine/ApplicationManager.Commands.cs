// Замена ядра системы безопасности: фабрика команд, программатор и сведения о рабочем месте управления.
using System;
using System.Threading;
using Core.DeviceTypes;

namespace Engine
{
    public partial class ApplicationManager
    {
        private Programmer programmer;

        public DevFactory GetDevFactory() => DevFactory.Instance;

        public Programmer GetProgrammer() => LazyInitializer.EnsureInitialized(ref programmer, () => new Programmer(Model));

        public ManagmentInfo ManagmentInfo { get; } = new ManagmentInfo();
    }

    /// <summary>
    /// Рабочее место, с которого управляют системой.
    /// </summary>
    public class ManagmentInfo
    {
        public string Workstation { get; } = Environment.MachineName;
    }
}
