// Stand-in for the host application's common data library (PrimeWorks.CommonData): units, readings types,
// the LoggingFunction that carries logged readings to the host, and channel IDs. Only what the driver calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace PrimeWorks.CommonData
{
    public enum DataUnitsEnum
    {
        None = 0,
        LitresPerSecond = 1,
        CubicMetresPerHour = 2,
        Litres = 3,
        CubicMetres = 4
    }

    public class DataUnitsType
    {
        public DataUnitsType(DataUnitsEnum a_enUnits) { Units = a_enUnits; }
        public DataUnitsEnum Units { get; set; }
        public override string ToString() => Units.ToString();
    }

    public enum ReadingsTypeEnum { Flow, Daily, MeterIndex, DailyVolume }

    public class ReadingsType
    {
        public ReadingsType(ReadingsTypeEnum a_enType) { Type = a_enType; }
        public ReadingsTypeEnum Type { get; set; }
        public override string ToString() => Type.ToString();
    }

    public enum LoggingFunctionEnum { VirtualFunction, PhysicalFunction }

    /// <summary>One logged quantity of a site: its description and its readings by time.</summary>
    public class LoggingFunction
    {
        public string Name { get; set; }
        public string SiteName { get; set; }
        public ReadingsTypeEnum ReadingsType { get; set; }
        public TimeSpan DataInterval { get; set; }
        public DataUnitsEnum DataUnits { get; set; }
        public LoggingFunctionEnum Type { get; set; }

        /// <summary>The readings, by time; a later value at the same time replaces the earlier one.</summary>
        public SortedList<DateTime, double> Readings { get; } = new SortedList<DateTime, double>();

        /// <summary>
        /// Adds values logged DataInterval apart, the first at a_dtStart. Serves both the ArrayList and the
        /// double[] callers. The block's units become the function's units (callers pass DataUnits itself).
        /// </summary>
        public void AddLoggedDataBlock(DateTime a_dtStart, IEnumerable a_objValues, DataUnitsEnum a_enUnits)
        {
            if (a_objValues == null)
                throw new ArgumentNullException(nameof(a_objValues));
            DataUnits = a_enUnits;
            int i = 0;
            foreach (object objValue in a_objValues)
            {
                DateTime dtAt = a_dtStart + TimeSpan.FromTicks(DataInterval.Ticks * i);
                Readings[dtAt] = Convert.ToDouble(objValue, CultureInfo.InvariantCulture);
                i++;
            }
        }
    }

    public class ChannelConfig
    {
        /// <summary>Channel ID from a zero-based channel index: "1" for 0, "2" for 1, ...</summary>
        public static string IndexToID(int a_intIndex)
        {
            return (a_intIndex + 1).ToString(CultureInfo.InvariantCulture);
        }
    }
}
