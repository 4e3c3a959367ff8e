// Замена внешней сборки Core: описание значения перечисления.
using System;
using System.ComponentModel;
using System.Linq;

namespace Core.SApi
{
    /// <summary>Расширения перечислений</summary>
    public static class EnumExtensions
    {
        /// <summary>Текст атрибута [Description] значения или его имя</summary>
        public static string GetDescription(this Enum value)
        {
            var field = value.GetType().GetField(value.ToString());
            var attribute = field?.GetCustomAttributes(typeof(DescriptionAttribute), false)
                                  .OfType<DescriptionAttribute>().FirstOrDefault();
            return attribute?.Description ?? value.ToString();
        }
    }
}
