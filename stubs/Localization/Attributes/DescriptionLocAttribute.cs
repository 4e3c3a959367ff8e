// Замена внешней сборки Localization: атрибут, хранящий ключ локализованного описания.
using System;

namespace Localization.Attributes
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
    public class DescriptionLocAttribute : Attribute
    {
        public DescriptionLocAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }
}
