namespace WirelExCofnigLoader {
    /// <summary>
    /// Общие параметры конфигурации: код системы, номер канала и частотный диапазон.
    /// </summary>
    public class ConfigInfo {

        public int SystemCode { get; set; }

        public string ChanelNumber { get; set; }

        public string FrequencyRange { get; set; }
    }
}
