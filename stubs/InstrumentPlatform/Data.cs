// Stand-in for the instrument platform: its parameter store and shared types. Parameters hold a
// value, a default, limits and flags; nothing here models the instrument.
using System;
using System.Collections;
using System.Collections.Generic;
using Agilent.SA.Serialize;
using Keysight.Ccl.Api.UI;

namespace Agilent.SA.Serialize
{
    public enum SaveRecallType { None, BothSaveRecall }
}

namespace Agilent.SA.Types
{
    public enum IFPathMode { Auto, Narrow, UNEXTENDED, IFIOOut }
    public enum ExtGain { None }
    public enum AuxIFOutMode { Off, SecondIF, ArbitraryIF }
    public enum PreampBand { Low, Full }
    public enum PNOMappingTable { None, PhaseNoiseOptions }
    public enum FastCaptureDataFormatType { Auto, Int16, Int32, Float32 }
}

namespace Agilent.SA.PlatformDatabase
{
    public interface ILoMapping { bool HasSpurAvoidance { get; } }

    class LoMapping : ILoMapping { public bool HasSpurAvoidance { get; set; } }
}

namespace Keysight.SA.Data
{
    public interface IParameter
    {
        string Key { get; set; }
        bool Enabled { get; set; }
        string DisabledErrorMessage { get; set; }
        SaveRecallType SaveRecallType { get; set; }
        event EventHandler ValueChanged;
        event EventHandler AfterValueChanged;
    }
    public interface IBooleanParameter : IParameter { bool Value { get; set; } bool DefaultValue { get; set; } }
    public interface IDoubleParameter : IParameter { double Value { get; set; } }
    public interface IRelativeAmplitudeParameter : IDoubleParameter { }
    public interface IFrequencyParameter : IDoubleParameter
    {
        double MinValue { get; set; }
        double MaxValue { get; set; }
        INumericStepProvider<double> StepProvider { get; set; }
        INumericStepProvider<double> RpgProvider { get; set; }
    }
    public interface IInt64Parameter : IParameter { long Value { get; set; } long MaxValue { get; set; } }
    public interface IEnumParameter : IParameter
    {
        Enum Value { get; set; }
        Enum DefaultValue { get; set; }
        IDictionary<Enum, EnumMember> Members { get; }
    }
    public interface IEnumParameter<T> : IEnumParameter { new T Value { get; set; } }
    public interface IBooleanParameterArray { int Size { get; } IBooleanParameter this[int index] { get; } }

    public class EnumMember { public string DisplayName { get; set; } }

    public abstract class Parameter : IParameter
    {
        public string Key { get; set; }
        public bool Enabled { get; set; } = true;
        public string DisabledErrorMessage { get; set; }
        public SaveRecallType SaveRecallType { get; set; }
        public event EventHandler ValueChanged;
        public event EventHandler AfterValueChanged;

        // Every set raises both events, even when the value is the same.
        protected void OnValueSet()
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
            AfterValueChanged?.Invoke(this, EventArgs.Empty);
        }
        internal abstract object Boxed { get; set; }
        internal abstract void Reset();
        internal virtual object Clip(object value) { return value; }
    }

    public class Parameter<T> : Parameter
    {
        T m_value;
        public T Value { get { return m_value; } set { m_value = value; OnValueSet(); } }
        public T DefaultValue { get; set; }
        internal override object Boxed { get { return Value; } set { Value = (T)value; } }
        internal override void Reset() { Value = DefaultValue; }
    }

    public class NumericParameter<T> : Parameter<T> where T : IComparable<T>
    {
        public T MinValue { get; set; }
        public T MaxValue { get; set; }
        internal override object Clip(object value)
        {
            T v = (T)Convert.ChangeType(value, typeof(T));
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
    }

    public class BooleanParameter : Parameter<bool>, IBooleanParameter { }

    public class DoubleParameter : NumericParameter<double>, IFrequencyParameter, IRelativeAmplitudeParameter
    {
        public INumericStepProvider<double> StepProvider { get; set; }
        public INumericStepProvider<double> RpgProvider { get; set; }
    }

    public class Int64Parameter : NumericParameter<long>, IInt64Parameter { }

    public class EnumParameter<T> : Parameter<T>, IEnumParameter<T> where T : struct, Enum
    {
        // members: the choices offered, all of T when null.
        public EnumParameter(bool sparse, IEnumerable<T> members)
        {
            foreach (T member in members ?? (T[])Enum.GetValues(typeof(T)))
                Members[member] = new EnumMember { DisplayName = member.ToString() };
        }
        public IDictionary<Enum, EnumMember> Members { get; } = new Dictionary<Enum, EnumMember>();
        Enum IEnumParameter.Value { get { return Value; } set { Value = (T)(object)value; } }
        Enum IEnumParameter.DefaultValue { get { return DefaultValue; } set { DefaultValue = (T)(object)value; } }
        internal override object Boxed { get { return Value; } set { Value = (T)Enum.ToObject(typeof(T), value); } }
    }

    public class BooleanParameterArray : IBooleanParameterArray
    {
        readonly BooleanParameter[] m_items;
        public BooleanParameterArray(int size)
        {
            m_items = new BooleanParameter[size];
            for (int i = 0; i < size; i++) m_items[i] = new BooleanParameter();
        }
        public int Size { get { return m_items.Length; } }
        public IBooleanParameter this[int index] { get { return m_items[index]; } }
    }

    public class ImmediateAction { }

    public static class InputFreqSetParameter
    {
        // The stand-in device's input range.
        public static double LookupPlatformMaxFrequency(IDataDictionary data) { return 26.5e9; }
        public static double LookupPlatformMinFrequency(IDataDictionary data) { return 0; }
    }

    public interface IDataDictionary : IDictionary
    {
        event EventHandler Presetting;
        event EventHandler Presetted;
        List<string> NonClippingList { get; }
        T SafeGet<T>(object key);
    }

    /// <summary>
    /// A key is looked up in the sharing table first, then in the own entries, then in the parent
    /// (a measurement's dictionary has the application's as parent).
    /// </summary>
    public class DataDictionary : Hashtable, IDataDictionary
    {
        readonly IDictionary m_parent;
        readonly IDictionary m_sharing;

        public DataDictionary(IDictionary parent, IDictionary sharing)
        {
            m_parent = parent;
            m_sharing = sharing;
        }

        public override object this[object key]
        {
            get { return m_sharing?[key] ?? base[key] ?? m_parent?[key]; }
            set { base[key] = value; }
        }

        public List<string> NonClippingList { get; } = new List<string>();
        public T SafeGet<T>(object key) { return DataDictionaryExtensions.SafeGet<T>(this, key); }
        public event EventHandler Presetting;
        public event EventHandler Presetted;

        internal P Put<P, V>(string key, P parameter, V value) where P : Parameter<V>
        {
            parameter.Key = key;
            parameter.Value = parameter.DefaultValue = value;
            this[key] = parameter;
            return parameter;
        }

        internal void Preset()
        {
            Presetting?.Invoke(this, EventArgs.Empty);
            ResetParameters();
            Presetted?.Invoke(this, EventArgs.Empty);
        }

        // Own entries only, and those of the measurements' dictionaries held here.
        void ResetParameters()
        {
            foreach (object value in new ArrayList(Values))
            {
                (value as Parameter)?.Reset();
                (value as DataDictionary)?.ResetParameters();
            }
        }
    }

    public static class DataDictionaryExtensions
    {
        public static T SafeGet<T>(this IDictionary data, object key)
        {
            return data[key] is T value ? value : default(T);
        }
    }
}
