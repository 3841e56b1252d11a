// Stand-in for the instrument platform: the measurement engine's pieces that a mode uses (IF path,
// measurements, their views). The measurements hold settings only; they compute no spectrum.
using System;
using System.Collections;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Xsa.Measurement.Core;

namespace Agilent.SA.IQAnalyzer
{
    public class ActiveIFDatabase
    {
        readonly Hashtable m_platformDB;
        public ActiveIFDatabase(Hashtable platformDB) { m_platformDB = platformDB; }

        /// <summary>The fast capture memory divided by the bytes of one I/Q point in the format.</summary>
        public long GetMaxFastCapturePoints(FastCaptureDataFormatType format, double sampleRate)
        {
            return m_platformDB.SafeGet<long>("FastCaptureMemory") / (format == FastCaptureDataFormatType.Int16 ? 4 : 8);
        }
    }
}

namespace Agilent.SA.Measurements
{
    public enum MeasMode { IQAnalyzer }

    public static class ScpiStrings
    {
        public const string SensPowRfPcen = "[:SENSe]:POWer[:RF]:PCENter";
    }

    public class CommonPreselectorCenter { }

    public static class AttenParamFactory
    {
        public static IDoubleParameter CreatePeakToAverageRatio(ScpiExtender extender, double value, bool enabled) { return new DoubleParameter(); }
    }

    public class ModeTriggerParamFactory : StateFactory { public ModeTriggerParamFactory(IDataDictionary data, ScpiExtender extender) { } }
    public class InternalCenterFreqStateFactory : StateFactory { public InternalCenterFreqStateFactory(IDataDictionary data) { } }

    public class CorrectionStateDepInfo : DependencyInfo { public CorrectionStateDepInfo(IDataDictionary data) { } }
    public class MPAdapterCorrectionStateDepInfo : DependencyInfo { public MPAdapterCorrectionStateDepInfo(IDataDictionary data) { } }
    public class ExternalDifReadyDepInfo : DependencyInfo { public ExternalDifReadyDepInfo(IDataDictionary data) { } }
    public class SignalInputPortDepInfo : DependencyInfo { public SignalInputPortDepInfo(IDataDictionary data) { } }

    public static class ExternalDifStateHelpers
    {
        public static void CleanupExtDifParams(IDataDictionary data) { }
    }

    public static class IFPathStateHelpers
    {
        public static bool IsWBDIF85MHz(Hashtable platformDB) { return platformDB.SafeGet<double>("WidebandIFBandwidth") == 85e6; }
        public static bool IsWBDIF125MHz(Hashtable platformDB) { return platformDB.SafeGet<double>("WidebandIFBandwidth") == 125e6; }

        public static void SetRecallingState(IDataDictionary data, bool recalling) { data["IFPathRecallingState"] = recalling; }

        /// <summary>A path with full bandwidth as it is; the narrow path becomes the wideband one where the device has it.</summary>
        public static IFPathMode GetNextWidestAvailablePathWithFullBW(IDataDictionary data, IFPathMode path)
        {
            return path == IFPathMode.Narrow && HasWidebandIF(data.SafeGet<Hashtable>("PlatformDatabase")) ? IFPathMode.UNEXTENDED : path;
        }

        internal static bool HasWidebandIF(Hashtable platformDB) { return platformDB.SafeGet<double>("WidebandIFBandwidth") > 0; }
    }

    /// <summary>Creates IFPathMode (also m_IFPathBwcc) and IFPathModeAuto; auto on puts the path to Auto.</summary>
    public class IFPathSelectionStateFactory : StateFactory
    {
        protected Hashtable m_pdb;
        protected IEnumParameter m_IFPathMode;
        protected IEnumParameter m_IFPathBwcc;
        protected IBooleanParameter m_IFPathModeAuto;

        public IFPathSelectionStateFactory(IDataDictionary data, bool extended)
        {
            var dictionary = (DataDictionary)data;
            m_pdb = data.SafeGet<Hashtable>("PlatformDatabase");
            var paths = ((IFPathMode[])Enum.GetValues(typeof(IFPathMode))).Where(path => path != IFPathMode.UNEXTENDED || IFPathStateHelpers.HasWidebandIF(m_pdb));
            m_IFPathMode = m_IFPathBwcc = dictionary.Put("IFPathMode", new EnumParameter<IFPathMode>(false, paths), IFPathMode.Auto);
            m_IFPathModeAuto = dictionary.Put("IFPathModeAuto", new BooleanParameter(), true);
            m_IFPathMode.SaveRecallType = m_IFPathModeAuto.SaveRecallType = Agilent.SA.Serialize.SaveRecallType.BothSaveRecall;
            m_IFPathModeAuto.ValueChanged += (sender, e) => { if (m_IFPathModeAuto.Value) m_IFPathMode.Value = IFPathMode.Auto; };
        }

        protected virtual void SetupScpiCommand() { }
    }

    public class IFPathScpi
    {
        readonly IDataDictionary m_data;
        public IFPathScpi(IDataDictionary data) { m_data = data; }
        public void AddScpi(ScpiTree tree) { tree.AddParameter("[:SENSe]:IFPath", () => m_data["IFPathMode"]); }
    }

    public class ApplicationScpiBuilder
    {
        readonly ScpiTree m_tree;
        public ApplicationScpiBuilder(ScpiTree tree, IDataDictionary data) { m_tree = tree; }
        public void AddInitFCapCommand(Action<OverlappedOperationEvent> init) { m_tree.Add(":INITiate:FCAPture", text => init(new OverlappedOperationEvent()), null); }
        public void AddAbortFCapCommand(Action abort) { m_tree.Add(":ABORt:FCAPture", text => abort(), null); }
    }

    /// <summary>A plain view container: shows the measurement's name.</summary>
    public class MeasurementViewContainer : Label, IMeasurementViewContainer
    {
        public MeasurementViewContainer(IMeasurement measurement)
        {
            Text = measurement.Name;
            TextAlign = ContentAlignment.MiddleCenter;
            Font = new Font(FontFamily.GenericSansSerif, 24);
        }
    }
}

namespace Agilent.SA.Measurements.ComplexSpectrum
{
    public class ComplexSpectrumMeas : MeasurementBase
    {
        public ComplexSpectrumMeas(ApplicationBase app, MeasConfig config, MeasMode mode)
            : base(app, config, "SPEC", "SPECtrum")
        {
            ((DataDictionary)DataDictionary).Put("SPEC_Span", new DoubleParameter { MinValue = 10, MaxValue = 300e6 }, 10e6);
        }
    }

    public class ComplexSpectrumViewContainer : MeasurementViewContainer
    {
        public ComplexSpectrumViewContainer(IMeasurement measurement) : base(measurement) { }
    }
}

namespace Agilent.SA.Measurements.Waveform
{
    public class IQAnalyzerWaveformMeas : MeasurementBase
    {
        public IQAnalyzerWaveformMeas(ApplicationBase app, WaveformMeasConfig config)
            : base(app, config, "WAV", "WAVeform") { }
    }

    public class IQAnalyzerWaveformViewContainer : MeasurementViewContainer
    {
        public IQAnalyzerWaveformViewContainer(IMeasurement measurement) : base(measurement) { }
    }
}
