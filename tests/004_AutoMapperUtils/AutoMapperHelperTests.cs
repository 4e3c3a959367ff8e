/*
 * Checks that AutoMapperHelper.SetMaxDepth, applied to every map through ForAllMaps, cuts a
 * self-referencing chain. A 40-link Link chain is mapped, and the resulting LinkDto chain must
 * hold exactly 32 nodes.
 */
using AutoMapper;
using AutoMapperUtils;
using Xunit;

namespace Tests.AutoMapperUtilsTests
{
    public class AutoMapperHelperTests
    {
        public class Link
        {
            public int Level { get; set; }
            public Link Next { get; set; }
        }

        public class LinkDto
        {
            public int Level { get; set; }
            public LinkDto Next { get; set; }
        }

        [Fact]
        public void ForAllMaps_SetMaxDepth_StopsADeepChainAt32Levels()
        {
            var config = new MapperConfiguration(cfg =>
            {
                cfg.CreateMap<Link, LinkDto>();
                cfg.ForAllMaps(AutoMapperHelper.SetMaxDepth);
            });
            var head = new Link { Level = 1 };
            var tail = head;
            // tail.Next is set before tail moves to the new link, which gives levels 1 to 40.
            for (var i = 2; i <= 40; i++)
                tail = tail.Next = new Link { Level = i };

            var dto = config.CreateMapper().Map<LinkDto>(head);

            var depth = 0;
            // Counts mapped nodes until Next is null.
            for (var node = dto; node != null; node = node.Next)
                depth++;
            Assert.Equal(32, depth);
        }
    }
}
