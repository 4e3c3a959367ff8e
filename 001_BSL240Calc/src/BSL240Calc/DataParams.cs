/*
 * Estimates how long a device loop may be for a given panel, cable and set of devices, and turns
 * the estimate into a text report. LoadData parses the device catalog and cable tables from XML
 * resource strings into dictionaries keyed by name, using the English set only for an en-US UI
 * culture. Grid rows copy a catalog DeviceData and add a quantity and an alarm flag. Calculate
 * sums the rows and records every intermediate in a CalculateResult keyed by ParamNames, which
 * GenerateReport and the result's display properties read back. Panel data, grid rows and results
 * write themselves under doc.ChildNodes[0] of an XmlDocument, and panel data and rows can be read
 * back.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Xml;
using System.IO;
using System.Threading;
using System.Globalization;
using System.ComponentModel;

namespace BSL240Calc.BSL240Calc
{
    internal static class LineCalculate
    {
        /// <summary>
        /// Derives three length limits: RC delay, supply voltage drop under the summed device
        /// current, and answer-window voltage drop across line plus isolators. Their minimum is the
        /// typical length. The worst case takes the same minimum but with the load limit scaled by
        /// the factor used for LengthMaxDueToLoadWorstCase. Both results are capped at 2.0.
        /// </summary>
        public static CalculateResult Calculate(PanelData panel, WireParameters wireParam, DeviceInGrid[] devices)
        {
            CalculateResult result = new CalculateResult();

            // предустановленный уставка бита стрэтто
            double preinstalledBitStretto = panel.IsAdaptive ? panel.MinAdapt : panel.MinFixed;
            // Adaptive panels use MinAdapt and others use MinFixed; this value sets the RC delay
            // budget (one tenth of it) and the bit width below.
            result.WriteParam(ParamNames.BitStrettoUsFisso, preinstalledBitStretto);

            // порог тока окна выдачи ответа (тест)
            double currentThreshold = panel.AnswWinCurrThreshold;
            // Held as double so the isolator limit below divides in floating point rather than in
            // integer arithmetic.
            result.WriteParam(ParamNames.CurrentLevelMa, panel.AnswWinCurrThreshold);

            // сумарное падение напряжения на линии (тест)
            int maxAnswerWindowTotalVoltageDrop = panel.AnswWinMaxVoltDrop - 2;
            // Integer subtraction: an AnswWinMaxVoltDrop of 10 leaves 8, and values below 2 give a
            // negative drop.
            result.WriteParam(ParamNames.VoltageMaxDropAnswWindow, maxAnswerWindowTotalVoltageDrop);

            // расчет макс.длины линии по RC
            double maxDelayRC = preinstalledBitStretto * 0.1f;
            // 0.1f is a float literal, so the product carries float rounding: a stretto of 100
            // gives 10.000000149..., not exactly 10.
            result.WriteParam(ParamNames.MaxDelayRC, maxDelayRC);

            double tau = wireParam.Capacitance * wireParam.Resistance * 2;  // тау=RC (Ом*нФ = мкс) !!!! w/o multipliyer !!!!
            // The same factor 2 on the per-km resistance appears again in the load and isolator
            // limits below.
            result.WriteParam(ParamNames.TauPerKm, tau);

            double lengthMaxDueToRC = maxDelayRC / tau * 1000; //  макс.длина линии от RC в метрах
            // Example: stretto 100, C = 100 and R = 20 give tau = 4000 and 10 / 4000 * 1000 ≈ 2.5.
            // A zero resistance or capacitance makes tau 0 and this limit +Infinity.
            result.WriteParam(ParamNames.LengthMaxDueToRC, lengthMaxDueToRC);

            //падение на длинных проводах в человеческом понимании
            double VBPI = panel.Voltage;
            double IVSA = 0;
            double capacitanceLoad = 0;
            double impedanceTotalDeviceIsolators = 0;

            // An empty device array leaves all three sums at zero, which puts a zero divisor into
            // the load limit and the per-device drop below.
            foreach (DeviceInGrid data in devices)
            {
                IVSA += data.GetTotalAbsorbedurrent();
                capacitanceLoad += data.GetTotalLoadCapacitance();
                impedanceTotalDeviceIsolators += data.GetTotalIsolatorResistance();
            }

            result.WriteParam(ParamNames.CurrentTotal, IVSA);
            result.WriteParam(ParamNames.CapacitanceLoad, capacitanceLoad);
            result.WriteParam(ParamNames.ImpendanceTotalDeviceIsolators, impedanceTotalDeviceIsolators );

            // 2.2f is also a float literal: a stretto of 100 gives about 220, and 37 such bits
            // give about 8140 for totalLowTime.
            double bitWide = 2.2f * preinstalledBitStretto;     // ширина бита
            result.WriteParam(ParamNames.BitWide, bitWide);
            double totalLowTime = bitWide * 37;     // суммарное время отсечки
            result.WriteParam(ParamNames.TotalLowTime, totalLowTime);
            // Recorded only; none of the length limits reads it. With no devices both operands are
            // 0, and the double division stores NaN.
            double voltageDropDevice = (totalLowTime * IVSA) / (capacitanceLoad * 1000000); //  падение на устройстве
            result.WriteParam(ParamNames.VoltageDropDevice, voltageDropDevice);
            // Fixed minimum device voltage, which the load limit subtracts from the panel voltage.
            double VminA = 15;
            result.WriteParam(ParamNames.VoltageMinAtDevice, VminA);

            // типичный случай
            double lengthMaxDueToLoad = (VBPI - VminA) / (wireParam.Resistance * 2 * IVSA) * 1000000; // в метрах : макс. длина по току из аналитического расчета  
            // Example: a 24 V panel, R = 20 and a 3000 µA total give (24 - 15) / (20 * 2 * 3000) *
            // 1000000 = 75. Zero current gives +Infinity, so this limit then never becomes the
            // minimum. A panel below 15 V makes it negative.
            result.WriteParam(ParamNames.LengthMaxDueToLoad, lengthMaxDueToLoad);

            // худший случай
            double lengthMaxDueToLoadWorstCase = lengthMaxDueToLoad * 0.5882352776180919; // худший случай длина линии 
            result.WriteParam(ParamNames.LengthMaxDueToLoadWorstCase, lengthMaxDueToLoadWorstCase);

            // Example: with R = 20, a drop of 8, a threshold of 100 and an isolator total of 0.5
            // give (8000 / 100 - 0.5) / 40 = 1.9875. The int drop is multiplied by 1000 first,
            // then divided in double.
            double maxLineLengthDueToIsolatorsTypical = (maxAnswerWindowTotalVoltageDrop*1000/currentThreshold - impedanceTotalDeviceIsolators) / (wireParam.Resistance * 2);
            // The isolator limit has no separate worst case; the same value feeds both minimums.
            double maxLineLengthDueToIsolatorsWorstCase = maxLineLengthDueToIsolatorsTypical;


            // определение типичной максимальной длины линии, как минимального арифметического из всех расчетов в типичном случае 
            double lengthMaxTemp = maxLineLengthDueToIsolatorsTypical;

            // Running minimum for the typical case, seeded with the isolator limit. A NaN on
            // either side of < leaves it unchanged.
            if (lengthMaxDueToRC < lengthMaxTemp)
            {
                // сравним с макс.длиной линии по RC  
                lengthMaxTemp = lengthMaxDueToRC;
            }

            if (lengthMaxDueToLoad < lengthMaxTemp)
            {
                // сравним с макс.длиной линии по нагрузке (перегрузе) в типичном случае  (из аналитического расчета макс. длины линии по току)
                lengthMaxTemp = lengthMaxDueToLoad;
            }


            // определение макс.длины линии в худшем случае
            double lengthMaxDueToLoadWorstCaseTemp = lengthMaxDueToLoad * 0.5882352776180919;
            double lengthMaxWorstCase;

            // Worst-case minimum, seeded with the scaled load limit and then lowered by the RC and
            // isolator limits in turn.
            if (lengthMaxDueToRC < lengthMaxDueToLoadWorstCaseTemp)
            {
                // сравним с макс.длиной линии по RC 
                lengthMaxDueToLoadWorstCaseTemp = lengthMaxDueToRC;
            }

            if (maxLineLengthDueToIsolatorsWorstCase < lengthMaxDueToLoadWorstCaseTemp)
            {
                lengthMaxDueToLoadWorstCaseTemp = maxLineLengthDueToIsolatorsWorstCase;
            }

            // проверка на максимально допустимую длину линии 2000м    
            if (lengthMaxDueToLoadWorstCaseTemp > 2.0 )
            {
                lengthMaxWorstCase = 2.0;
            }
            else
            {
                lengthMaxWorstCase = lengthMaxDueToLoadWorstCaseTemp;
            }

            // GenerateReport and the display getters label both results as kilometres, and both
            // are capped at 2.0. A NaN fails the > test and passes through the cap unchanged.
            if (lengthMaxTemp > 2.0)
            {
                lengthMaxTemp = 2.0;
            }


            result.WriteParam(ParamNames.LengthMaxWorstCase, lengthMaxWorstCase );
            result.WriteParam(ParamNames.LengthMaxStandartCase, lengthMaxTemp);
            
            return result;

        }

        /// <summary>
        /// Runs Calculate again on the same inputs and lays out plain text. Numbers are appended
        /// unrounded in the thread's current culture, unlike the two-decimal display getters of
        /// CalculateResult.
        /// </summary>
        public static string GenerateReport(PanelData panel, WireParameters wireParam,  DeviceInGrid[] devices)
        {

            CalculateResult result = Calculate(panel, wireParam, devices);

            StringBuilder reportSB = new StringBuilder();

            reportSB.Append("**********************");
            reportSB.Append(Environment.NewLine);
            reportSB.Append("LOOP CALCULATOR REPORT");
            reportSB.Append(Environment.NewLine);
            reportSB.Append("**********************");
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Параметры контура: ");
            reportSB.Append(Environment.NewLine);
            reportSB.Append(panel.Name);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Сопротивление контура (Ом/км):  ");
            reportSB.Append(wireParam.Resistance);
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Емкость контура (нФ/км):  ");
            reportSB.Append(wireParam.Capacitance);
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Напряжение панели (В):  ");
            reportSB.Append(panel.Voltage);
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Суммарный ток потребления (мкА):  ");
            reportSB.Append(result.GetParam(ParamNames.CurrentTotal));
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Состав системы:  ");
            reportSB.Append(Environment.NewLine);
            // One line per grid row, so rows of the same device in and out of alarm are listed
            // separately.
            foreach (DeviceInGrid data in devices)
            {
                reportSB.Append(data.Quantity);
                reportSB.Append(" ");
                reportSB.Append(data.Name);
                reportSB.Append(" ");
                if (data.IsAlarm)
                    reportSB.Append(" В режиме тревоги");
                reportSB.Append(Environment.NewLine);
            }
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);

            reportSB.Append("Расчетная длина линии :  ");
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);
            reportSB.Append("Типичная (км):  ");
            reportSB.Append(result.GetParam(ParamNames.LengthMaxStandartCase));
            reportSB.Append(Environment.NewLine);
            reportSB.Append(Environment.NewLine);
            reportSB.Append("Минимальная (км):  ");
            reportSB.Append(result.GetParam(ParamNames.LengthMaxWorstCase));
            reportSB.Append(Environment.NewLine);


            return reportSB.ToString();
        }


    }

    internal static class LoadData
    {
        /// <summary>
        /// Fills a new dictionary keyed by device name. A duplicate name makes Dictionary.Add
        /// throw, and the catch below rewraps it, so the whole load fails.
        /// </summary>
        public static void LoadBslDevices(out Dictionary<string, DeviceData> bslDevices)
        {
            bslDevices = new Dictionary<string, DeviceData>();

            XmlDocument doc = new XmlDocument();

            StringReader textReader = new StringReader(Properties.Resources.BslDevices);
            // CultureInfo has no == overload, so this compares references. It matches when the
            // culture was assigned from GetCultureInfo("en-US"), as Main does, because that call
            // returns a cached instance.
            if (Thread.CurrentThread.CurrentUICulture == CultureInfo.GetCultureInfo("en-US"))
                textReader = new StringReader(Properties.Resources.BslDevicesEN);

            if (textReader == null)
                throw new ApplicationException("Ошибка во время загрузки устройств");
            doc.Load(textReader);
            XmlNodeList listDevices = doc.GetElementsByTagName("Device");
            // An XML syntax error in doc.Load above escapes unwrapped; this check reports only an
            // empty Device list.
            if (listDevices.Count == 0)
                throw new ApplicationException("Ошибка во время загрузки устройств (Не найдена метка 'Device')");

            // A missing attribute, an unparsable number or a duplicate name is rethrown as
            // ApplicationException carrying only the inner message.
            try
            {
                foreach (XmlNode deviceNode in listDevices)
                {
                    string name = deviceNode.Attributes["Name"].Value;
                    int current = int.Parse(deviceNode.Attributes["Current"].Value);
                    int currentAlarm = int.Parse(deviceNode.Attributes["AlarmedCurrent"].Value);
                    int capacitive = int.Parse(deviceNode.Attributes["Capacitance"].Value);
                    // int.Parse and float.Parse use the current culture, so number formats in the
                    // resource, such as the decimal separator, must match it.
                    float resistance = float.Parse(deviceNode.Attributes["Resistance"].Value);
                    // AddressUse defaults to 1 when absent. A missing AlarmLimited gives null,
                    // which DeviceData turns into HasAlarmMode = false.
                    int addressUse = deviceNode.Attributes["AddressUse"] == null ? 1 : int.Parse(deviceNode.Attributes["AddressUse"].Value);
                    bool? alarmLimited = deviceNode.Attributes["AlarmLimited"] == null ? null : (bool?)bool.Parse(deviceNode.Attributes["AlarmLimited"].Value);
                    DeviceData device = new DeviceData(name, current, currentAlarm, capacitive, resistance, addressUse, alarmLimited);
                    bslDevices.Add(device.Name, device);
                }
            }
            catch(Exception e)
            {
                throw new ApplicationException("Ошибка во время загрузки устройств: " + e.Message);
            }

            return;
        }

        /// <summary>
        /// Builds one WireData per Cable element, each holding WireParameters keyed by the child's
        /// Param attribute. The culture choice, error wrapping and duplicate-key behaviour follow
        /// LoadBslDevices.
        /// </summary>
        public static void LoadBsiCables(out Dictionary<string, WireData> cables)
        {
            cables = new Dictionary<string, WireData>();

            XmlDocument doc = new XmlDocument();

            StringReader textReader = new StringReader(Properties.Resources.Cables);
            if (Thread.CurrentThread.CurrentUICulture == CultureInfo.GetCultureInfo("en-US"))
                textReader = new StringReader(Properties.Resources.CablesEN);

            if (textReader == null)
                throw new ApplicationException("Ошибка во время загрузки параметров кабелей");
            doc.Load(textReader);

            XmlNodeList listCables = doc.GetElementsByTagName("Cable");
            if (listCables.Count == 0)
                throw new ApplicationException("Ошибка во время загрузки параметров кабелей (Не найдена метка 'Cable')");

            try
            {
                foreach (XmlNode cableNode in listCables)
                {

                    string name = cableNode.Attributes["Name"].Value;
                    string pname = cableNode.Attributes["ParamName"].Value;
                    XmlNodeList childs = cableNode.ChildNodes;
                    Dictionary<string, WireParameters> param = new Dictionary<string, WireParameters>();
                    // Every child node must carry Param, Res and Cap; the doubles are parsed with
                    // the current culture.
                    foreach (XmlNode wireNode in childs)
                    {
                        string meas = wireNode.Attributes["Param"].Value;
                        double res = double.Parse(wireNode.Attributes["Res"].Value);
                        double cap = double.Parse(wireNode.Attributes["Cap"].Value);
                        param.Add(meas, new WireParameters(res, cap));
                    }
                    cables.Add(name, new WireData(name, pname, param));
                }
            }
            catch (Exception e)
            {
                throw new ApplicationException("Ошибка во время загрузки параметров кабелей: " + e.Message);
            }

            return;
        }
    }




    // наборы значений для заполнения таблицы 1
    internal class PanelData
    {
        public const string XML_NAME = "PanelData";

        /// <summary>
        /// The argument order differs from the property order: minAdapt comes before minFixed and
        /// volt, and LoadDataFromXML follows it.
        /// </summary>
        public PanelData(
            string name, 
            int minAdapt, 
            int minFixed, 
            int volt, 
            int maxNumOfSensorsInAlarm, 
            int maxCurrent, 
            bool isAdaptive,
            int answWinCurrThreshold,
            int answWinMaxVoltDrop,
            int addrNumberMax)
        {
            Name = name;
            Voltage = volt;
            MaxNumOfSensorsInAlarm = maxNumOfSensorsInAlarm;
            MaxCurrentMa = maxCurrent;
            IsAdaptive = isAdaptive;
            MinAdapt = minAdapt;
            MinFixed = minFixed;
            AnswWinCurrThreshold = answWinCurrThreshold;
            AnswWinMaxVoltDrop = answWinMaxVoltDrop;
            AddressNumberMax = addrNumberMax;
        }

        public string Name { get; }
        public int Voltage { get; }
        public int MaxNumOfSensorsInAlarm { get; }
        public int MaxCurrentMa { get; }
        public bool IsAdaptive { get; }
        public int MinFixed { get; }
        public int MinAdapt { get; }
        public int AnswWinCurrThreshold { get; }
        public int AnswWinMaxVoltDrop { get; }
        public int AddressNumberMax { get;  }

        /// <summary>
        /// Appends under doc.ChildNodes[0], so the document must already have a node there. Each
        /// value becomes an attribute named like its property, which LoadDataFromXML reads back;
        /// IsAdaptive is written as "True" or "False", which bool.Parse accepts.
        /// </summary>
        public void WriteDataToXML(ref XmlDocument doc)
        {
            XmlElement child = doc.CreateElement(XML_NAME);
            child.SetAttribute("Name", Name);
            child.SetAttribute("Voltage", Voltage.ToString());
            child.SetAttribute("MaxNumOfSensorsInAlarm", MaxNumOfSensorsInAlarm.ToString());
            child.SetAttribute("MaxCurrentMa", MaxCurrentMa.ToString());
            child.SetAttribute("IsAdaptive", IsAdaptive.ToString());
            child.SetAttribute("MinFixed", MinFixed.ToString());
            child.SetAttribute("MinAdapt", MinAdapt.ToString());
            child.SetAttribute("AnswWinCurrThreshold", AnswWinCurrThreshold.ToString());
            child.SetAttribute("AnswWinMaxVoltDrop", AnswWinMaxVoltDrop.ToString());
            child.SetAttribute("AddressNumberMax", AddressNumberMax.ToString());
            doc.ChildNodes[0].AppendChild(child);
        }

        /// <summary>
        /// Every attribute is required: a missing one throws NullReferenceException and a malformed
        /// number FormatException, and neither is caught here.
        /// </summary>
        public static PanelData LoadDataFromXML(XmlNode el)
        {
            string name = el.Attributes["Name"].Value;
            int volt = int.Parse(el.Attributes["Voltage"].Value);
            int maxNumOfSensorsInAlarm = int.Parse(el.Attributes["MaxNumOfSensorsInAlarm"].Value);
            int maxCurrent = int.Parse(el.Attributes["MaxCurrentMa"].Value);
            bool isAdaptive = bool.Parse(el.Attributes["IsAdaptive"].Value);
            int minFixed = int.Parse(el.Attributes["MinFixed"].Value);
            int minAdapt = int.Parse(el.Attributes["MinAdapt"].Value);
            int answWinCurrThreshold = int.Parse(el.Attributes["AnswWinCurrThreshold"].Value);
            int answWinMaxVoltDrop = int.Parse(el.Attributes["AnswWinMaxVoltDrop"].Value);
            int addrNumberMax = int.Parse(el.Attributes["AddressNumberMax"].Value);

            return new PanelData(name, minAdapt, minFixed, volt, maxNumOfSensorsInAlarm, maxCurrent, isAdaptive, answWinCurrThreshold, answWinMaxVoltDrop, addrNumberMax);
        }

    }

    public class DeviceData
    {
        public DeviceData(string name, int currMa, int currAlarmMa, int capacitance, float resistance, int addressUse, bool? alarmLimited)
        {
            Name = name;
            CurrentMa = currMa;
            CurrentAlarmMa = currAlarmMa;
            LoadCapacitance = capacitance;
            Resistance = resistance;
            AddressUse = addressUse;
            // A null alarmLimited marks an entry without an alarm mode. AlarmLimited is then false
            // as well, so only HasAlarmMode tells the two cases apart.
            if (alarmLimited == null)
            {
                HasAlarmMode = false;
                AlarmLimited = false;
            }
            else
            {
                HasAlarmMode = true;
                AlarmLimited = alarmLimited.Value;
            }
        }

        public string Name { get; }
        public int CurrentMa { get; } // [μA]
        public int CurrentAlarmMa { get; } // [μA]
        public int LoadCapacitance { get; } // [nF]
        public float Resistance { get; } // [Om]
        public int AddressUse { get; }
        public bool AlarmLimited { get; }
        public bool HasAlarmMode { get; set; }
    }

    /// <summary>
    /// A catalog device placed in the loop, with a count and an alarm flag. Quantity raises
    /// PropertyChanged so bound views refresh. IsAlarm is fixed at construction, so changing the
    /// alarm state needs a new row.
    /// </summary>
    public class DeviceInGrid : DeviceData, INotifyPropertyChanged
    {
        /// <summary>
        /// The base constructor gets null for a catalog entry without alarm mode, so the grid row
        /// keeps the entry's HasAlarmMode.
        /// </summary>
        public DeviceInGrid(DeviceData devData, int quantity, bool isAlarm ) : base(devData.Name, devData.CurrentMa, devData.CurrentAlarmMa, devData.LoadCapacitance, devData.Resistance, devData.AddressUse, devData.HasAlarmMode ? (bool?)devData.AlarmLimited : null)
        {
            Quantity = quantity;
            IsAlarm = isAlarm;
        }

        public const string XML_NAME = "Devices";

        private int _Quantity;

		public int Quantity
        {
            get { return _Quantity; }
            set {
                _Quantity = value;
                OnPropertChanged("Quantity");
                }
        }
        public bool IsAlarm { get; }

        public string DeviceStateColor
        {
            get {
                string tColor;
                if (IsAlarm)
                {
                    tColor = "Red";
                }
                else
                {
                    tColor =  "White";
                }
                return tColor;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Uses the alarm current only for rows in alarm: 4 devices drawing 300 µA normally and
        /// 5000 µA in alarm give 1200 or 20000. Int arithmetic is unchecked by default, so a
        /// product beyond int range wraps.
        /// </summary>
        public int GetTotalAbsorbedurrent()
        {
            if (IsAlarm)
            {
                return CurrentAlarmMa * Quantity;
            }
            else
            {
                return CurrentMa * Quantity;
            }
        }
        
        public int GetTotalLoadCapacitance()
        {
            return LoadCapacitance * Quantity;
        }

        /// <summary>
        /// float Resistance times int Quantity is computed in float and widened to double on
        /// return.
        /// </summary>
        public double GetTotalIsolatorResistance()
        {
            return Resistance * Quantity;
        }

        public int GetTotalAddressUse()
        {
            return Quantity * AddressUse;
        }

        /// <summary>
        /// Only the name, quantity and alarm state are saved; LoadDataFromXML takes the electrical
        /// values from the catalog again.
        /// </summary>
        public void WriteDataToXML(XmlDocument doc)
        {
            XmlElement child = doc.CreateElement(XML_NAME);
            child.SetAttribute("Name", Name);
            child.SetAttribute("Quantity", Quantity.ToString());
            child.SetAttribute("IsAlarm", IsAlarm.ToString());
            doc.ChildNodes[0].AppendChild(child);
        }

        public static DeviceInGrid LoadDataFromXML( XmlNode node, Dictionary<string, DeviceData> bslDevices)
        {
            string name = node.Attributes["Name"].Value;
            int quantity = int.Parse(node.Attributes["Quantity"].Value);
            bool isAlarm = bool.Parse(node.Attributes["IsAlarm"].Value);
            // Throws KeyNotFoundException when the saved name is missing from the dictionary
            // passed in.
            DeviceInGrid devInCol = new DeviceInGrid(bslDevices[name], quantity, isAlarm);

            return devInCol ;
        }

        
        protected void OnPropertChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Adds another row's count only when both name and alarm state match, so 3 + 2 gives 5 and
        /// the setter raises PropertyChanged once. Otherwise it returns false and changes nothing.
        /// </summary>
        public bool Merge(DeviceInGrid dg)
        {
            if (Name != dg.Name)
                return false;

            if (IsAlarm != dg.IsAlarm)
                return false;

            Quantity += dg.Quantity;
            return true;
        }

        /// <summary>
        /// Works like Merge but subtracts. Nothing bounds the result, so the quantity can reach
        /// zero or go negative.
        /// </summary>
        public bool RemoveDevices(DeviceInGrid dg)
        {
            if (Name != dg.Name)
                return false;

            if (IsAlarm != dg.IsAlarm)
                return false;

            Quantity -= dg.Quantity ;
            return true;
        }


    }

    /// <summary>
    /// Stores calculated values by ParamNames. The three keys read by the display getters start as
    /// NaN, so they show an empty string before any calculation. Other keys exist only after
    /// WriteParam, and GetParam throws KeyNotFoundException for a key never written.
    /// </summary>
    public class CalculateResult
    {
        private const string XML_NAME = "RESULT";
        private readonly Dictionary<ParamNames, double> CalculatedParams;

        public CalculateResult()
        {
            CalculatedParams = new Dictionary<ParamNames, double>
            {
                { ParamNames.LengthMaxStandartCase, Double.NaN },
                { ParamNames.LengthMaxWorstCase, Double.NaN },
                { ParamNames.CurrentTotal, Double.NaN }
            };
        }

        public string GetLengthTypical
        {
            get
            {
                double param = CalculatedParams[ParamNames.LengthMaxStandartCase];
                // Rounded to two decimals with the default to-even midpoint rule and formatted
                // with the current culture.
                if (!Double.IsNaN(param))
                    return Math.Round(param, 2).ToString() + " км.";
                return String.Empty;
            }
        }

        public string GetLengthMinimal
        {
            get
            {
                double param = CalculatedParams[ParamNames.LengthMaxWorstCase];
                if (!Double.IsNaN(param))
                    return Math.Round(param, 2).ToString() + " км.";
                return String.Empty;
            }
        }

        public string GetCurrentTotal
        {
            get
            {
                double param = CalculatedParams[ParamNames.CurrentTotal];
                // The total is kept in µA; dividing by 1000 gives mA, so 20000 is shown as 20 мА.
                if (!Double.IsNaN(param))
                    return Math.Round(param / 1000, 2).ToString() + " мА.";
                return String.Empty;
            }
        }

        public void WriteParam(ParamNames name, double value)
        {
            if (CalculatedParams.ContainsKey(name))
            {
                CalculatedParams[name] = value;
            }
            else
            {
                CalculatedParams.Add(name, value);
            }
        }

        public double GetParam(ParamNames name)
        {
            return CalculatedParams[name];
        }

        /// <summary>
        /// Declared without override, so it hides object.ToString and runs only through a
        /// CalculateResult-typed reference. Each line holds the enum name and the unrounded value.
        /// </summary>
        public string ToString()
        {
            StringBuilder sb = new StringBuilder();

            foreach (var item in CalculatedParams)
            {
                sb.Append(item.Key);
                sb.Append(" ");
                sb.Append(item.Value);
                sb.Append(Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one child element per stored value, named after the ParamNames member, with the
        /// value rounded to two decimals. The group goes under doc.ChildNodes[0], like the other
        /// writers.
        /// </summary>
        public void WriteDataToXML(ref XmlDocument doc)
        {
            XmlElement child = doc.CreateElement(XML_NAME);

            foreach (var item in CalculatedParams)
            {
                XmlElement paramChild = doc.CreateElement(item.Key.ToString());

                paramChild.SetAttribute("value", Math.Round( item.Value, 2).ToString());
                child.AppendChild(paramChild);

            }

            doc.ChildNodes[0].AppendChild(child);
        }     
    }
}
