// Stand-in for the instrument platform: its utilities, and the device settings of App.config.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Keysight.Ccl.Api.UI;

namespace Agilent.SA.Utils
{
    public static class IoUtils
    {
        /// <summary>The device as App.config's appSettings describe it (a copy a test may change).</summary>
        public static readonly NameValueCollection Settings = new NameValueCollection(ConfigurationManager.AppSettings);

        internal static T Setting<T>(string key) { return (T)Convert.ChangeType(Settings[key], typeof(T), CultureInfo.InvariantCulture); }

        // No licence for external mixing on the stand-in.
        public static bool ExtMixerIsLicensed { get { return false; } }
        public static bool PreselScpiAvailable { get { return Setting<bool>("PreselScpiAvailable"); } }
        public static bool IsIfioAsRfio { get { return Setting<bool>("IfioAsRfio"); } }
    }

    public static class AssertUtil
    {
        public static void DebugAssert(string message, bool condition) { Debug.Assert(condition, message); }
    }

    public static class ArrayUtil
    {
        public static ListValue SingleNaN() { return new ListValue(new[] { float.NaN }); }
    }

    public enum StepDirection { Increase, Decrease }

    public static class CommonPPDSequence
    {
        /// <summary>The mantissas of a decade: 1, 2, 5.</summary>
        public static readonly double[] threePPD = { 1, 2, 5 };

        /// <summary>The next value of the sequence above (Increase) or below (Decrease) the value, rounded to the resolution.</summary>
        public static double NextVal(double value, double resolution, double[] perDecade, StepDirection direction)
        {
            double decade = Math.Pow(10, Math.Floor(Math.Log10(value)));
            var sequence = new[] { decade / 10, decade, decade * 10 }.SelectMany(d => perDecade.Select(m => d * m)).ToList();
            double next = direction == StepDirection.Increase
                ? sequence.First(v => v > value * (1 + 1e-12))
                : sequence.Last(v => v < value * (1 - 1e-12));
            return Math.Round(next / resolution) * resolution;
        }
    }
}

namespace Agilent.SA.Instrument.Shared.Utils
{
    public static class ListValueUtil
    {
        public static void Fill<T>(IList<T> list, T value)
        {
            for (int i = 0; i < list.Count; i++)
                list[i] = value;
        }
    }
}
