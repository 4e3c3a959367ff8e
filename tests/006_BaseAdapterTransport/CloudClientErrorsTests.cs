/*
 * Checks that every CloudClientErrors member carries a DescriptionLoc attribute whose key is
 * "@+TR.CloudErr." followed by the member name. It also checks that the enum has 12 distinct
 * values.
 */
using System;
using System.Linq;
using System.Reflection;
using BaseAdapterTransport.Core.Transport.Impl;
using Localization.Attributes;
using Xunit;

namespace Tests.BaseAdapterTransportTests
{
    public class CloudClientErrorsTests
    {
        [Fact]
        public void EveryError_CarriesItsLocalizationKey()
        {
            foreach (CloudClientErrors error in Enum.GetValues(typeof(CloudClientErrors)))
            {
                // GetField by member name returns the enum field that holds the attribute.
                var field = typeof(CloudClientErrors).GetField(error.ToString());
                var attribute = field.GetCustomAttribute<DescriptionLocAttribute>();
                Assert.Equal("@+TR.CloudErr." + error, attribute.Key);
            }
            // Distinct int values are counted, so two names sharing one value would count once.
            Assert.Equal(12, Enum.GetValues(typeof(CloudClientErrors)).Cast<int>().Distinct().Count());
        }
    }
}
