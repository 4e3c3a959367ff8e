// Замена внешней сборки Core: объект, указанный пользователю.
using System;

namespace Core.IndicatedItems
{
    public class IndicatedItem
    {
        public IndicatedItem(Guid guid)
        {
            Guid = guid;
        }

        public Guid Guid { get; }
    }
}
