// Stand-in for the instrument platform: the application framework that a mode is built on, with
// the host commands of shared/PLATFORM.md (preset, save/recall, measurement switch, init).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Windows.Forms;
using Agilent.SA.InstInterfaces;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;
using Xsa.Measurement.Core;

namespace Xsa.Measurement.Core
{
    public class MeasConfig
    {
        public bool SupportBBIQ, UseAutoIFType, UseExtGainBtsMs, UseCFStep, SupportFastCapture, SupportAuxWB,
            Support_RF2_Input_mmWave, SupportExtDif, SupportExtDifAuto, SupportExternalMixing, SupportAmpcor,
            SupportMPAdapterAmpcor;
        public PNOMappingTable PhaseNoiseOptionTable;
    }

    public class WaveformMeasConfig : MeasConfig { }
}

namespace Common.DR
{
    public abstract class DependencyInfo
    {
        public virtual void Adjust() { }
        public virtual void DisconnectEvents() { }
    }

    public class PureSuperiorDepInfo : DependencyInfo
    {
        public PureSuperiorDepInfo(IDataDictionary data, string key, bool superior) { }
    }

    public class DependencyResolver
    {
        readonly List<DependencyInfo> m_infos = new List<DependencyInfo>();
        public void Add(DependencyInfo info) { m_infos.Add(info); }
        public void Init() { AdjustAll(); }
        internal void AdjustAll() { m_infos.ForEach(info => info.Adjust()); }
        internal void DisconnectAll() { m_infos.ForEach(info => info.DisconnectEvents()); }
    }
}

namespace Agilent.SA.Application.ResourceCatalog.files.Common
{
    public static class CommonResources
    {
        public const string NoPreamp = "No preamp on this instrument";
        public const string AutoNotAllowed = "Auto is not allowed for this setting";
        public const string FcUnavailableMeas = "Fast capture is not available for this measurement";
        public const string FcNotIfPath = "Fast capture is not available on this IF path";
        public const string FcNotBalUn = "Fast capture is not available with the balanced input";
        public const string CmdOwsError = "No fast capture data to fetch";
    }
}

namespace Agilent.SA.Application
{
    public static class ApplicationResourceHelper
    {
        public static string GetMessage(string id) { return id; }
        public static string GetEnglishMessage(string id) { return id; }
    }

    /// <summary>The appSettings of the program's App.config.</summary>
    public class AssemblySettings
    {
        public string this[string key] { get { return ConfigurationManager.AppSettings[key]; } }
    }

    public class ArrayManager<T> { }

    public interface IApplication
    {
        string Name { get; }
        IDataDictionary DataDictionary { get; }
        IMeasurement CurrentMeasurement { get; }
        event EventHandler MeasurementSwappedEvent;
        IMeasurement GetMeasurement(string name);
    }

    public abstract class ApplicationBase : IApplication, IDisposable
    {
        static readonly Dictionary<int, Hashtable> s_registers = new Dictionary<int, Hashtable>();

        protected readonly ScpiExtender _scpiExtender;
        protected readonly Hashtable _sharingTable = new Hashtable();
        protected readonly object CtrlSynch = new object();

        protected ApplicationBase()
        {
            var platformDB = new Hashtable
            {
                { "PreampMaxFreq", IoUtils.Setting<double>("PreampMaxFreq") },
                { "FastCaptureHW", IoUtils.Setting<bool>("FastCaptureHW") },
                { "FastCaptureMemory", IoUtils.Setting<long>("FastCaptureMemory") },
                { "FastCaptureBlockSizeMax", IoUtils.Setting<long>("FastCaptureBlockSizeMax") },
                { "WidebandIFBandwidth", IoUtils.Setting<double>("WidebandIFBandwidth") },
                { "IfPathSelectable", IoUtils.Setting<bool>("IfPathSelectable") },
                { "LOMapping", new LoMapping { HasSpurAvoidance = IoUtils.Setting<bool>("SpurAvoidance") } },
            };
            var data = new DataDictionary(null, null);
            data["PlatformDatabase"] = platformDB;
            data["AmpcorLLAllowed"] = IoUtils.Setting<bool>("AmpcorAllowed");
            data["MPAdapterAmpcorLLAllowed"] = IoUtils.Setting<bool>("MPAdapterAmpcorAllowed");
            data.Put("Center Frequency", new DoubleParameter(), 1e9);
            data.Put("Digital Bus LVDS Out", new BooleanParameter(), false);
            data.Put("Electrical Atten State", new BooleanParameter(), false);
            data.Put("Internal Preamp", new BooleanParameter(), false);
            data.Put("Internal Preamp Band", new EnumParameter<PreampBand>(false, null), PreampBand.Low);
            data.Put("Auto Align Allowed", new BooleanParameter(), true);
            foreach (string key in new[] { "ExtGainPreampDb", "ExtGainMsDb", "ExtGainBtsDb", "ExtGainMsLossDb", "ExtGainBtsLossDb" })
                data.Put(key, new DoubleParameter { MinValue = -100, MaxValue = 100 }, 0.0);
            data.Put("ExtGainEnum", new EnumParameter<ExtGain>(false, null), ExtGain.None);
            data.Put("MPAdapterAmpcorApplyCorrections", new BooleanParameter(), false);
            data["MPAdapterAmpcorState"] = new BooleanParameterArray(4);
            data.Put("ExternalDifReady", new BooleanParameter(), IoUtils.Setting<bool>("ExternalDifConnected"));
            data.Put("Combined IF Out", new EnumParameter<AuxIFOutMode>(false, null), AuxIFOutMode.Off);
            ContinuousMode = data.Put("ContinuousMode", new BooleanParameter(), true);
            DataDictionary = data;
            ScpiTree = new ScpiTree(data);
            _scpiExtender = new ScpiExtender(ScpiTree);
        }

        public string Name { get { return ApplicationName; } }
        public string ApplicationName { get; protected set; }
        public int HelpContext { get; protected set; }
        public IDataDictionary DataDictionary { get; }
        public ScpiTree ScpiTree { get; }
        public IBooleanParameter ContinuousMode { get; }
        public DependencyResolver DependencyResolver { get; } = new DependencyResolver();
        public Dictionary<string, IMeasurement> Measurements { get; } = new Dictionary<string, IMeasurement>();
        public IMeasurement CurrentMeasurement { get; private set; }
        public event EventHandler MeasurementSwappedEvent;
        internal Hashtable SharingTable { get { return _sharingTable; } }

        public virtual void Initialize(IApplicationInfo appInfo, string measName) { }

        protected void AddMeasurement(IMeasurement measurement)
        {
            Measurements[measurement.Name] = measurement;
            DataDictionary[measurement.Name] = measurement.DataDictionary;
        }

        protected void SetDefaultOrSelectedMeasurement(IMeasurement defaultMeasurement, string measName)
        {
            CurrentMeasurement = measName != null && Measurements.ContainsKey(measName) ? Measurements[measName] : defaultMeasurement;
        }

        public IMeasurement GetMeasurement(string name)
        {
            IMeasurement measurement;
            Measurements.TryGetValue(name, out measurement);
            return measurement;
        }

        protected ArrayManager<T> GetArrayManager<T>() { return new ArrayManager<T>(); }

        protected internal virtual void AddScpi(ScpiTree tree)
        {
            var data = (DataDictionary)DataDictionary;
            tree.Add("*RST", text => data.Preset(), null);
            tree.Add("*SAV", text => s_registers[int.Parse(text)] = SavedState(), null);
            tree.Add("*RCL", text => Recall(int.Parse(text)), null);
            foreach (IMeasurement measurement in Measurements.Values)
            {
                IMeasurement swapTo = measurement;
                tree.Add(":CONFigure:" + swapTo.ScpiName, text => SwitchMeasurement(swapTo), null);
            }
            tree.Add(":INITiate[:IMMediate]", text => DoInit(null), null);
            tree.AddParameter(":INITiate:CONTinuous", () => ContinuousMode);
            tree.AddParameter("[:SENSe]:FREQuency:CENTer", () => CurrentMeasurement.DataDictionary["Center Frequency"]);
            tree.AddParameter("[:SENSe]:SPECtrum:FREQuency:SPAN", () => GetMeasurement("SPEC").DataDictionary["SPEC_Span"]);
            tree.AddParameter("[:SENSe]:SPECtrum:SRATe", () => GetMeasurement("SPEC").DataDictionary["SPEC_SampleRate"]);
            tree.AddParameter("[:SENSe]:WAVeform:SRATe", () => GetMeasurement("WAV").DataDictionary["WAV_SampleRate"]);
            tree.AddParameter("[:SENSe]:POWer[:RF]:GAIN[:STATe]", () => data["Internal Preamp"]);
            tree.AddParameter("[:SENSe]:POWer[:RF]:EATTenuation:STATe", () => data["Electrical Atten State"]);
            tree.AddParameter(":OUTPut:DBUS[:STATe]", () => data["Digital Bus LVDS Out"]);
            tree.AddParameter(":OUTPut:AUX:IF", () => data["Combined IF Out"]);
        }

        protected void AddInitPauResCommands(ScpiTree tree)
        {
            tree.Add(":INITiate:PAUSe", text => DoPause(), null);
            tree.Add(":INITiate:RESume", text => Paused = false, null);
        }

        internal bool Paused { get; private set; }
        protected void DoPause() { Paused = true; }
        public virtual void DoAbort() { CurrentMeasurement.Abort(); }

        public virtual void DoInit(OverlappedOperationEvent overlappedOperationEvent)
        {
            CurrentMeasurement.InitiateMeasurement();
            overlappedOperationEvent?.Set();
        }

        internal void SwitchMeasurement(IMeasurement measurement)
        {
            InstrumentServiceProvider.Notifier.Notify(NotificationCategory.Measurement);
            DoStop();
            CurrentMeasurement = measurement;
            MeasurementSwappedEvent?.Invoke(this, EventArgs.Empty);
            DoStart();
        }

        // The parameters marked for save/recall, enums as int.
        Hashtable SavedState()
        {
            var values = new Hashtable();
            foreach (object value in ((Hashtable)DataDictionary).Values)
            {
                var parameter = value as Parameter;
                if (parameter != null && parameter.SaveRecallType != Agilent.SA.Serialize.SaveRecallType.None)
                    values[parameter.Key] = parameter.Boxed is Enum ? Convert.ToInt32(parameter.Boxed) : parameter.Boxed;
            }
            return new Hashtable { { Name, values } };
        }

        void Recall(int register)
        {
            Hashtable saved;
            if (!s_registers.TryGetValue(register, out saved))
            {
                MessageService.Post(ScpiStatusNumber.DataCorruptOrStale, "Register " + register + " is empty");
                return;
            }
            RecallState(new Hashtable { { Name, new Hashtable((Hashtable)saved[Name]) } });
        }

        public virtual void RecallState(Hashtable data)
        {
            RecallingState(data);
            foreach (DictionaryEntry entry in (Hashtable)data[Name])
            {
                var parameter = DataDictionary[entry.Key] as Parameter;
                if (parameter != null)
                    ScpiTree.Set(parameter, entry.Value, false);
            }
        }

        protected virtual void RecallingState(Hashtable data) { }

        protected void SetAmplitudeCorrectionStates(bool on) { }

        protected internal virtual void DoStart() { PrepareMeasurement(); }
        protected internal virtual void DoStop() { }
        public virtual void PrepareMeasurement() { }
        public virtual void PrepareResources() { }
        public virtual void ReleaseResources() { }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                DependencyResolver.DisconnectAll();
        }
    }

    public abstract class MeasurementBase : IMeasurement
    {
        protected MeasurementBase(ApplicationBase app, MeasConfig config, string name, string scpiName)
        {
            MeasConfig = config;
            Name = name;
            ScpiName = scpiName;
            var data = new DataDictionary(app.DataDictionary, app.SharingTable);
            data.Put("Center Frequency", new DoubleParameter(), 1e9);
            data.Put(name + "_SampleRate", new DoubleParameter { MinValue = 100, MaxValue = 300e6 }, 10e6);
            data["ActiveIFDB"] = new Agilent.SA.IQAnalyzer.ActiveIFDatabase(app.DataDictionary.SafeGet<Hashtable>("PlatformDatabase"));
            DataDictionary = data;
        }

        public MeasConfig MeasConfig { get; }
        public string Name { get; }
        public string ScpiName { get; }
        public IDataDictionary DataDictionary { get; }
        public IBooleanParameter AverageState { get; } = new BooleanParameter();

        public void ConstructRelationWithMac(string name) { }
        public void Abort() { }
        public void WaitMeasureDone() { }

        /// <summary>While fast capture is activated, captures FastCaptureLength I/Q points of a test signal.</summary>
        public void InitiateMeasurement()
        {
            if (!DataDictionary.SafeGet<IBooleanParameter>("FastCaptureActivated").Value)
                return;
            List<float> buffer = FastCaptureCommon.FastCaptureBuffer;
            buffer.Clear();
            long length = DataDictionary.SafeGet<IInt64Parameter>("FastCaptureLength").Value;
            for (long i = 0; i < length; i++)
            {
                buffer.Add((float)Math.Cos(i * Math.PI / 8));
                buffer.Add((float)Math.Sin(i * Math.PI / 8));
            }
        }

        /// <summary>The next FastCaptureBlockSize points from FastCapturePointer; moves the pointer on.</summary>
        public ListValue GetFastCaptureData()
        {
            IInt64Parameter pointer = DataDictionary.SafeGet<IInt64Parameter>("FastCapturePointer");
            long block = DataDictionary.SafeGet<IInt64Parameter>("FastCaptureBlockSize").Value;
            List<float> buffer = FastCaptureCommon.FastCaptureBuffer;
            int start = (int)Math.Min(2 * pointer.Value, buffer.Count);
            int count = (int)Math.Min(2 * block, buffer.Count - start);
            pointer.Value += block;
            return new ListValue(buffer.GetRange(start, count).ToArray());
        }
    }

    public class ScpiExtender
    {
        readonly ScpiTree m_tree;
        internal ScpiExtender(ScpiTree tree) { m_tree = tree; }
        internal void Add(string header, IParameter parameter) { m_tree.AddParameter(header, () => parameter); }
        public void SetImmediateActionCommand(ImmediateAction action, string header) { m_tree.Add(header, text => { }, null); }
    }

    public abstract class StateFactory
    {
        readonly List<KeyValuePair<string, IParameter>> m_commands = new List<KeyValuePair<string, IParameter>>();

        protected void SetScpiCommand(IParameter parameter, string header, bool set, bool query) { SetScpiCommandAlias(parameter, header); }
        protected void SetScpiCommandAlias(IParameter parameter, string header) { m_commands.Add(new KeyValuePair<string, IParameter>(header, parameter)); }
        internal void HandCommandsTo(ScpiExtender extender) { m_commands.ForEach(command => extender.Add(command.Key, command.Value)); }
    }

    public class StateFactoryManager : IDisposable
    {
        readonly ScpiExtender m_extender;
        public StateFactoryManager(IDataDictionary data, ScpiExtender extender) { m_extender = extender; }
        public void Add(StateFactory factory, bool frontPanel) { factory.HandCommandsTo(m_extender); }
        public void Dispose() { }
    }

    public class CalcDataCompPeak
    {
        public CalcDataCompPeak(int maxTraceIndex, bool complex, ApplicationBase app) { }
        public void AddScpi(ScpiTree tree) { }
    }

    /// <summary>The view of an application: one view container a measurement, the current one shown.</summary>
    public class ApplicationView : UserControl
    {
        protected IApplication _application;
        protected IDataDictionary _dataDictionary;
        protected Control _currentMeasView;
        readonly Dictionary<IMeasurement, Control> m_views = new Dictionary<IMeasurement, Control>();

        public ApplicationView() { }

        public ApplicationView(InstrumentStyle style, IApplication app)
        {
            _application = app;
            _dataDictionary = app.DataDictionary;
            app.MeasurementSwappedEvent += (sender, e) => ActiveMeasurementView = (IMeasurementViewContainer)m_views[app.CurrentMeasurement];
        }

        public IDataDictionary DataDictionary { get { return _dataDictionary; } }
        public IApplication Application { get { return _application; } }

        public IMeasurementViewContainer ActiveMeasurementView
        {
            get { return _currentMeasView as IMeasurementViewContainer; }
            set
            {
                _currentMeasView = (Control)value;
                foreach (Control view in m_views.Values)
                    view.Visible = view == _currentMeasView;
            }
        }

        protected void AddView(IMeasurement measurement, Type viewContainerType, object info)
        {
            var view = (Control)Activator.CreateInstance(viewContainerType, measurement);
            view.Dock = DockStyle.Fill;
            view.Visible = false;
            Controls.Add(view);
            m_views[measurement] = view;
            if (measurement == _application.CurrentMeasurement)
                _currentMeasView = view;
        }

        protected virtual void ProcessModeSetup() { }
        internal void ModeSetup() { ProcessModeSetup(); }
    }
}
