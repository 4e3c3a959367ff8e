/*
 * Maps a 40-link chain of self-referencing objects with AutoMapper, passing every map through
 * AutoMapperHelper.SetMaxDepth. It then walks the copy to its end and prints the last Level
 * reached.
 */
using System;
using AutoMapper;
using AutoMapperUtils;

namespace Examples
{
    /// <summary>
    /// 004: цепочка из 40 звеньев, ссылающихся друг на друга, отображается не глубже 32 уровней.
    /// </summary>
    internal static class AutoMapperExample
    {
        private class Link
        {
            public int Level { get; set; }
            public Link Next { get; set; }
        }

        private class LinkCopy
        {
            public int Level { get; set; }
            public LinkCopy Next { get; set; }
        }

        public static void Run()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Link, LinkCopy>();
                cfg.ForAllMaps(AutoMapperHelper.SetMaxDepth);
            });
            var head = new Link { Level = 1 };
            var tail = head;
            for (var i = 2; i <= 40; i++)
                tail = tail.Next = new Link { Level = i };

            var copy = config.CreateMapper().Map<LinkCopy>(head);
            var last = copy;
            // Levels start at 1, so the last copied Level equals the depth the mapping reached.
            while (last.Next != null)
                last = last.Next;
            Console.WriteLine("Исходная цепочка: 40 уровней; отображено уровней: {0}", last.Level);
        }
    }
}
