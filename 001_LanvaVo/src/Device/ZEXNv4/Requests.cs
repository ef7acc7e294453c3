using System.Collections.Generic;

namespace LanvaVo.Device.ZEXNv4
{
    /// <summary>
    /// Body of GetMeasurements; a weld record (Weld.Measurements) also carries the heating and
    /// cooling times in seconds and the output energy.
    /// </summary>
    public class Measurements
    {
        public float TempOutside;
        public float TempTransformer;
        public float Frequency;
        public float InputVoltage;
        public float OutputVoltage;
        public float OutputCurrent;
        public int HeatingTime;
        public int CoolingTime;
        public float? OutputEnergy;
    }

    /// <summary>
    /// Body of GetStatistics: one histogram per measured value.
    /// </summary>
    internal class Statistics
    {
        public StatisticsValue<int> InputVoltage;
        public StatisticsValue<int> OutputVoltage;
        public StatisticsValue<int> OutputCurrent;
        public StatisticsValue<int> TempTransformer;
        public StatisticsValue<int> TempOutside;
        public StatisticsValue<int> PowerOn;
    }

    /// <summary>
    /// Histogram: bucket i covers MinValue + i * Step to one Step more; an empty bucket is null.
    /// </summary>
    internal class StatisticsValue<T>
    {
        public T MinValue;
        public T Step;
        public List<StatisticsValue> Items;
    }

    public enum WeldingDataAction
    {
        Start,
        Stop,
        Update
    }

    /// <summary>
    /// Body of Welding: starts, stops or updates calibration welding at the given voltage.
    /// </summary>
    public class WeldingData
    {
        public WeldingDataAction Action;
        public float Voltage;
    }

    public enum FormatMode
    {
        Welds,
        Translations
    }

    public class FormatMemoryData
    {
        public FormatMode Mode;
    }

    public class WeldIdx
    {
        public int WeldIndex;
    }

    /// <summary>
    /// Body of AddTranslation: all texts of one language.
    /// </summary>
    public class Translation
    {
        public Language Language;
        public TextItem[] Texts;
    }

    public class Language
    {
        public int Index;
        public string Name;
    }

    /// <summary>
    /// Text id (I) and text (T).
    /// </summary>
    public class TextItem
    {
        public int I;
        public string T;
    }

    /// <summary>
    /// Body of LangCharsDefinition: the user-defined LCD glyphs of every language.
    /// </summary>
    public class LangsCharsDefinition
    {
        public LangCharsDefinition[] D;
    }

    public class LangCharsDefinition
    {
        public Language L;
        public CharDefinition[] D;
    }

    /// <summary>
    /// Glyph id (I) and its eight row bytes packed into two Int32 values (D).
    /// </summary>
    public class CharDefinition
    {
        public byte I;
        public int[] D;
    }
}
