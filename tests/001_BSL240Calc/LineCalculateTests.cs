/*
 * Exercises LineCalculate on one fixed panel, wire and device list. The tests cover the limits and
 * lengths it computes, a system with no devices, the text report, a save to XML and load back, and
 * how grid rows merge and shrink. Panel() and Devices() build fresh objects for each test, while
 * Detector and Isolator are shared entries that the round-trip test also uses as its catalogue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using BSL240Calc.BSL240Calc;
using Xunit;

namespace Tests.BSL240CalcTests
{
    public class LineCalculateTests
    {
        private static readonly DeviceData Detector = new DeviceData("Извещатель", 1000, 2500, 2, 0f, 1, true);
        private static readonly DeviceData Isolator = new DeviceData("Изолятор", 0, 0, 1, 34f, 1, null);

        // напряжение 16 В, уставка 100, порог 20 мА, падение 10 В
        private static PanelData Panel() => new PanelData("Панель", 50, 100, 16, 5, 500, false, 20, 10, 240);

        // ток 10 * 1000 + 2500 = 12500 мкА, сумма изоляторов 340 Ом
        private static DeviceInGrid[] Devices() => new[]
        {
            new DeviceInGrid(Detector, 10, false),
            new DeviceInGrid(Detector, 1, true),
            new DeviceInGrid(Isolator, 10, false),
        };

        [Fact]
        public void Calculate_TakesTheSmallestLimit()
        {
            var result = LineCalculate.Calculate(Panel(), new WireParameters(20, 50), Devices());

            Assert.Equal(8, result.GetParam(ParamNames.VoltageMaxDropAnswWindow));
            Assert.Equal(2000, result.GetParam(ParamNames.TauPerKm));
            // A third argument to Assert.Equal is the number of decimal places compared, for
            // example 5 for LengthMaxDueToRC and 9 for LengthMaxDueToLoad.
            Assert.Equal(5, result.GetParam(ParamNames.LengthMaxDueToRC), 5);
            Assert.Equal(220, result.GetParam(ParamNames.BitWide), 3);
            Assert.Equal(8140, result.GetParam(ParamNames.TotalLowTime), 1);
            Assert.Equal(12500, result.GetParam(ParamNames.CurrentTotal));
            // 32 equals 11 detectors × 2 plus 10 isolators × 1, taking the fourth constructor
            // argument of each.
            Assert.Equal(32, result.GetParam(ParamNames.CapacitanceLoad));
            Assert.Equal(2, result.GetParam(ParamNames.LengthMaxDueToLoad), 9);
            // типичная: изоляторы (400 - 340) / 40 = 1.5; минимальная: нагрузка 2 * 0.588
            Assert.Equal(1.5.ToString() + " км.", result.GetLengthTypical);
            // 2 × 0.588 = 1.176 appears here rounded to 1.18; the expected strings go through
            // ToString, so the decimal separator follows the current culture.
            Assert.Equal(1.18.ToString() + " км.", result.GetLengthMinimal);
            Assert.Equal(12.5.ToString() + " мА.", result.GetCurrentTotal);
        }

        [Fact]
        public void Calculate_EmptySystemHasNoLoadLimit_AndLengthIsCappedAt2km()
        {
            var none = new DeviceInGrid[0];
            var result = LineCalculate.Calculate(Panel(), new WireParameters(100, 50), none);
            Assert.Equal(double.PositiveInfinity, result.GetParam(ParamNames.LengthMaxDueToLoad));
            Assert.Equal(1, result.GetParam(ParamNames.LengthMaxStandartCase), 6);
            Assert.Equal(1, result.GetParam(ParamNames.LengthMaxWorstCase), 6);
            Assert.Equal("0 мА.", result.GetCurrentTotal);

            // This wire differs only in its first parameter, 20 instead of 100; with it, both the
            // typical and the minimal length read 2 km.
            result = LineCalculate.Calculate(Panel(), new WireParameters(20, 50), none);
            Assert.Equal("2 км.", result.GetLengthTypical);
            Assert.Equal("2 км.", result.GetLengthMinimal);
        }

        [Fact]
        public void GenerateReport_ListsDevicesAndLengths()
        {
            var report = LineCalculate.GenerateReport(Panel(), new WireParameters(20, 50), Devices());
            // Lines are matched whole, so the format must include the trailing space after a
            // device without the alarm state and the two spaces before the alarm text.
            var lines = report.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Contains("Панель", lines);
            Assert.Contains("10 Извещатель ", lines);
            Assert.Contains("1 Извещатель  В режиме тревоги", lines);
            Assert.Contains("10 Изолятор ", lines);
            Assert.Contains("Типичная (км):  1.5".Replace("1.5", 1.5.ToString()), lines);
            // The report's minimal length is matched only by its start, 1.17, which fits 2 × 0.588
            // = 1.176 rather than the rounded 1.18.
            Assert.Contains(lines, l => l.StartsWith("Минимальная (км):  " + 1.17.ToString()));
        }

        [Fact]
        public void SavedSystem_LoadsBack()
        {
            var panel = Panel();
            var rows = Devices();
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement("System"));
            panel.WriteDataToXML(ref doc);
            foreach (var row in rows)
                row.WriteDataToXML(doc);
            LineCalculate.Calculate(panel, new WireParameters(20, 50), rows).WriteDataToXML(ref doc);

            var loaded = new XmlDocument();
            loaded.LoadXml(doc.OuterXml);
            var nodes = loaded.DocumentElement.ChildNodes.Cast<XmlNode>().ToList();
            // Rows are resolved by device name, so the catalogue must hold every name that was
            // saved.
            var catalogue = new Dictionary<string, DeviceData> { { Detector.Name, Detector }, { Isolator.Name, Isolator } };
            var p = PanelData.LoadDataFromXML(nodes.Single(n => n.Name == PanelData.XML_NAME));
            var devices = nodes.Where(n => n.Name == DeviceInGrid.XML_NAME).Select(n => DeviceInGrid.LoadDataFromXML(n, catalogue)).ToList();

            Assert.Equal((panel.Name, 50, 100, 16, 5, 500, false, 20, 10, 240),
                (p.Name, p.MinAdapt, p.MinFixed, p.Voltage, p.MaxNumOfSensorsInAlarm, p.MaxCurrentMa, p.IsAdaptive, p.AnswWinCurrThreshold, p.AnswWinMaxVoltDrop, p.AddressNumberMax));
            Assert.Equal(rows.Select(r => (r.Name, r.Quantity, r.IsAlarm)), devices.Select(r => (r.Name, r.Quantity, r.IsAlarm)));
            Assert.Equal(1.5.ToString(), loaded.SelectSingleNode("/System/RESULT/LengthMaxStandartCase/@value").Value);
            // Recalculating from the loaded panel and rows gives the same 12500 µA total, so
            // quantities and alarm states survived the round trip.
            Assert.Equal(12500, LineCalculate.Calculate(p, new WireParameters(20, 50), devices.ToArray()).GetParam(ParamNames.CurrentTotal));
        }

        [Fact]
        public void Rows_MergeAndRemoveOnlyWithTheSameNameAndState()
        {
            var row = new DeviceInGrid(Detector, 3, false);
            Assert.False(row.Merge(new DeviceInGrid(Detector, 2, true)));
            Assert.False(row.Merge(new DeviceInGrid(Isolator, 2, false)));
            // Only a row with the same device and the same alarm state merges: 3 + 2 = 5.
            Assert.True(row.Merge(new DeviceInGrid(Detector, 2, false)));
            Assert.Equal(5, row.Quantity);

            Assert.False(row.RemoveDevices(new DeviceInGrid(Detector, 1, true)));
            // Removing as many devices as the row holds succeeds and leaves a quantity of 0.
            Assert.True(row.RemoveDevices(new DeviceInGrid(Detector, 5, false)));
            Assert.Equal(0, row.Quantity);
        }
    }
}
