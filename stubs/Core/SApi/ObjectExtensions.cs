// Замена внешней сборки Core: расширения объектов.
using System;

namespace Core.SApi
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Результат функции от объекта или ifNull, если объекта нет.
        /// </summary>
        public static TOut Return<TIn, TOut>(this TIn o, Func<TIn, TOut> f, TOut ifNull) where TIn : class
        {
            return o == null ? ifNull : f(o);
        }
    }
}
