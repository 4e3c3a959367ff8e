namespace BSL240Calc.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("BSL240Calc.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string aboutTabHeader {
            get {
                return ResourceManager.GetString("aboutTabHeader", resourceCulture);
            }
        }

        public static System.Drawing.Icon bsl240 {
            get {
                object obj = ResourceManager.GetObject("bsl240", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        public static System.Drawing.Icon BSL240CALCul {
            get {
                object obj = ResourceManager.GetObject("BSL240CALCul", resourceCulture);
                return ((System.Drawing.Icon)(obj));
            }
        }

        public static string BslDevices {
            get {
                return ResourceManager.GetString("BslDevices", resourceCulture);
            }
        }

        public static string BslDevicesEN {
            get {
                return ResourceManager.GetString("BslDevicesEN", resourceCulture);
            }
        }

        public static string Cables {
            get {
                return ResourceManager.GetString("Cables", resourceCulture);
            }
        }

        public static string CablesEN {
            get {
                return ResourceManager.GetString("CablesEN", resourceCulture);
            }
        }

        public static string MainLabel {
            get {
                return ResourceManager.GetString("MainLabel", resourceCulture);
            }
        }

        public static string TabCable {
            get {
                return ResourceManager.GetString("TabCable", resourceCulture);
            }
        }

        public static string TabCapacity {
            get {
                return ResourceManager.GetString("TabCapacity", resourceCulture);
            }
        }

        public static string TabConductorDiameter {
            get {
                return ResourceManager.GetString("TabConductorDiameter", resourceCulture);
            }
        }

        public static string TabConductorSection {
            get {
                return ResourceManager.GetString("TabConductorSection", resourceCulture);
            }
        }

        public static string TabDevices {
            get {
                return ResourceManager.GetString("TabDevices", resourceCulture);
            }
        }

        public static string TabDevicesInAlarm {
            get {
                return ResourceManager.GetString("TabDevicesInAlarm", resourceCulture);
            }
        }

        public static string TabHeaderCalculator {
            get {
                return ResourceManager.GetString("TabHeaderCalculator", resourceCulture);
            }
        }

        public static string TabLineLength {
            get {
                return ResourceManager.GetString("TabLineLength", resourceCulture);
            }
        }

        public static string TabMinimal {
            get {
                return ResourceManager.GetString("TabMinimal", resourceCulture);
            }
        }

        public static string TabQuantity {
            get {
                return ResourceManager.GetString("TabQuantity", resourceCulture);
            }
        }

        public static string TabReport {
            get {
                return ResourceManager.GetString("TabReport", resourceCulture);
            }
        }

        public static string TabResults {
            get {
                return ResourceManager.GetString("TabResults", resourceCulture);
            }
        }

        public static string TabToAdd {
            get {
                return ResourceManager.GetString("TabToAdd", resourceCulture);
            }
        }

        public static string TabToClearSystem {
            get {
                return ResourceManager.GetString("TabToClearSystem", resourceCulture);
            }
        }

        public static string TabToDelete {
            get {
                return ResourceManager.GetString("TabToDelete", resourceCulture);
            }
        }

        public static string TabToLoadSystem {
            get {
                return ResourceManager.GetString("TabToLoadSystem", resourceCulture);
            }
        }

        public static string TabToSaveSystem {
            get {
                return ResourceManager.GetString("TabToSaveSystem", resourceCulture);
            }
        }

        public static string TabTotalCurrent {
            get {
                return ResourceManager.GetString("TabTotalCurrent", resourceCulture);
            }
        }

        public static string TabTypeCable {
            get {
                return ResourceManager.GetString("TabTypeCable", resourceCulture);
            }
        }

        public static string TabTypical {
            get {
                return ResourceManager.GetString("TabTypical", resourceCulture);
            }
        }

        public static string TavConductorResistance {
            get {
                return ResourceManager.GetString("TavConductorResistance", resourceCulture);
            }
        }

        public static string VersionHeader {
            get {
                return ResourceManager.GetString("VersionHeader", resourceCulture);
            }
        }
    }
}
