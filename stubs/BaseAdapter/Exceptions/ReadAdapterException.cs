// Замена внешней сборки BaseAdapter: ошибка чтения из адаптера.
namespace BaseAdapter.Exceptions
{
    using System;

    public class ReadAdapterException : Exception
    {
        public ReadAdapterException() : base("Ошибка чтения из адаптера.")
        {
        }
    }
}
