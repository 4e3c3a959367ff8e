using System.Collections.Generic;

namespace BSL240Calc.BSL240Calc
{
    /// <summary>
    /// Параметры проводника кабеля.
    /// </summary>
    internal class WireParameters
    {
        public WireParameters(double res, double cap)
        {
            Resistance = res;
            Capacitance = cap;
        }

        public double Resistance { get; } // [Ом/км]
        public double Capacitance { get; } // [нФ/км]
    }

    /// <summary>
    /// Кабель из справочника: имя, имя столбца параметра проводника (сечение или диаметр)
    /// и параметры проводника по значению этого столбца.
    /// </summary>
    internal class WireData
    {
        public WireData(string name, string paramName, Dictionary<string, WireParameters> parameters)
        {
            Name = name;
            ParamName = paramName;
            Parameters = parameters;
        }

        public string Name { get; }
        public string ParamName { get; }
        public Dictionary<string, WireParameters> Parameters { get; }
    }
}
