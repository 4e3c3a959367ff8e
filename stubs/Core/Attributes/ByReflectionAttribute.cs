// Замена внешней сборки Core: отметка члена, вызываемого через отражение.
namespace Core.Attributes
{
    using System;

    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property)]
    public class ByReflectionAttribute : Attribute
    {
        public ByReflectionAttribute(string description)
        {
        }
    }
}
