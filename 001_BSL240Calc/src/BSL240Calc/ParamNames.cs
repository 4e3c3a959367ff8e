namespace BSL240Calc.BSL240Calc
{
    /// <summary>
    /// Имена параметров, которые LineCalculate записывает в CalculateResult; имя параметра
    /// становится именем XML-элемента при сохранении результата.
    /// </summary>
    public enum ParamNames
    {
        BitStrettoUsFisso,
        CurrentLevelMa,
        VoltageMaxDropAnswWindow,
        MaxDelayRC,
        TauPerKm,
        LengthMaxDueToRC,
        CurrentTotal,
        CapacitanceLoad,
        ImpendanceTotalDeviceIsolators,
        BitWide,
        TotalLowTime,
        VoltageDropDevice,
        VoltageMinAtDevice,
        LengthMaxDueToLoad,
        LengthMaxDueToLoadWorstCase,
        LengthMaxWorstCase,
        LengthMaxStandartCase
    }
}
