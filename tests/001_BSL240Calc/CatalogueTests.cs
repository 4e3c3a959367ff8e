/*
 * Checks that LoadData reads the device and cable catalogues of the current UI language and that a
 * malformed entry ends in ApplicationException. InCultures runs a load under a chosen UI culture
 * with ru-RU formatting and restores both cultures afterwards. The failure cases use reflection to
 * put FakeResources into the private static resourceMan field of Resources, so the loader reads
 * only the XML given by each case.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Threading;
using BSL240Calc.BSL240Calc;
using BSL240Calc.Properties;
using Xunit;

namespace Tests.BSL240CalcTests
{
    public class CatalogueTests
    {
        /// <summary>Подменяет строки ресурсов на время проверки.</summary>
        private class FakeResources : ResourceManager
        {
            private readonly Dictionary<string, string> values;
            public FakeResources(Dictionary<string, string> values) { this.values = values; }
            /// <summary>
            /// Any name not in the dictionary throws KeyNotFoundException, which
            /// Assert.Throws&lt;ApplicationException&gt; does not accept, so the loader may ask
            /// only for the one key each case supplies.
            /// </summary>
            public override string GetString(string name, CultureInfo culture) { return values[name]; }
        }

        private static void InCultures(string uiCulture, Action action)
        {
            var thread = Thread.CurrentThread;
            var (ui, culture) = (thread.CurrentUICulture, thread.CurrentCulture);
            thread.CurrentUICulture = CultureInfo.GetCultureInfo(uiCulture);
            // Number formatting is pinned to ru-RU so that parsing does not depend on the
            // machine's culture; only the UI culture varies between calls.
            thread.CurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
            try { action(); }
            finally { (thread.CurrentUICulture, thread.CurrentCulture) = (ui, culture); }
        }

        [Fact]
        public void LoadBslDevices_ReadsTheCatalogueOfTheUiLanguage()
        {
            Dictionary<string, DeviceData> ru = null, en = null;
            InCultures("ru", () => LoadData.LoadBslDevices(out ru));
            InCultures("en-US", () => LoadData.LoadBslDevices(out en));

            // The en catalogue must have as many entries as the ru one, here five.
            Assert.Equal(5, ru.Count);
            Assert.Equal(ru.Count, en.Count);
            var smoke = ru["Извещатель дымовой"];
            Assert.Equal((250, 3000, 1, 1, true, true), (smoke.CurrentMa, smoke.CurrentAlarmMa, smoke.LoadCapacitance, smoke.AddressUse, smoke.HasAlarmMode, smoke.AlarmLimited));
            var module = en["Input/output module"];
            Assert.Equal((2, false), (module.AddressUse, module.HasAlarmMode));
            Assert.Equal(1f, en["Loop isolator"].Resistance);
        }

        [Fact]
        public void LoadBsiCables_ReadsTheCatalogueOfTheUiLanguage()
        {
            Dictionary<string, WireData> ru = null, en = null;
            InCultures("ru", () => LoadData.LoadBsiCables(out ru));
            InCultures("en-US", () => LoadData.LoadBsiCables(out en));

            var phone = ru["Телефонный кабель"];
            Assert.Equal("Diameter", phone.ParamName);
            // Keys are compared as a sequence, so their order must be 0,5 then 0,8; ParamName
            // stays an English word in the ru catalogue too.
            Assert.Equal(new[] { "0,5", "0,8" }, phone.Parameters.Keys);
            var wire = en["Twisted pair cable"].Parameters["1.5"];
            Assert.Equal((12.0, 110.0), (wire.Resistance, wire.Capacitance));
            Assert.Equal("Section", en["Twisted pair cable"].ParamName);
        }

        /// <summary>
        /// Each row breaks one thing: Current given as 1.5, no Resistance, AlarmLimited='yes', an
        /// Item element instead of Device, Res='x', and no Cap.
        /// </summary>
        [Theory]
        [InlineData("BslDevices", "<D><Device Name='A' Current='1.5' AlarmedCurrent='1' Capacitance='1' Resistance='0'/></D>")]
        [InlineData("BslDevices", "<D><Device Name='A' Current='1' AlarmedCurrent='1' Capacitance='1'/></D>")]
        [InlineData("BslDevices", "<D><Device Name='A' Current='1' AlarmedCurrent='1' Capacitance='1' Resistance='0' AlarmLimited='yes'/></D>")]
        [InlineData("BslDevices", "<D><Item Name='A'/></D>")]
        [InlineData("Cables", "<C><Cable Name='K' ParamName='Section'><W Param='1' Res='x' Cap='1'/></Cable></C>")]
        [InlineData("Cables", "<C><Cable Name='K' ParamName='Section'><W Param='1' Res='1'/></Cable></C>")]
        public void BadCatalogueEntry_GivesApplicationException(string key, string xml)
        {
            // The field is looked up by name, so if Resources has no resourceMan field, GetField
            // returns null and the next line throws NullReferenceException.
            var field = typeof(Resources).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
            field.SetValue(null, new FakeResources(new Dictionary<string, string> { { key, xml } }));
            try
            {
                InCultures("ru", () => Assert.Throws<ApplicationException>(() =>
                {
                    if (key == "Cables")
                        LoadData.LoadBsiCables(out _);
                    else
                        LoadData.LoadBslDevices(out _);
                }));
            }
            finally
            {
                // Clearing the field removes FakeResources even when the assertion fails.
                field.SetValue(null, null);
            }
        }
    }
}
