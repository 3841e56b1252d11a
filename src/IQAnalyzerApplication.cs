/*
 * Runs the IQ analyzer mode. It builds a complex-spectrum measurement and a waveform measurement
 * from nearly identical configurations, registers mode-level parameters in the shared data
 * dictionary, and wires up SCPI commands, dependency rules and preset/recall hooks. Initialize
 * runs a fixed sequence in which later steps rely on earlier ones. Fast capture is coordinated
 * through the FastCaptureActivated parameter, the m_InitFastCaptureCalled flag and a
 * ManualResetEvent, so a fetch waits until a running capture ends. A flag set by mode/measurement
 * switch listeners is consumed by the next DoStart, and a one-minute timer reposts an advisory
 * while digital bus streaming is on.
 */
using System;
using System.Collections;
using System.Threading;

namespace Agilent.SA.IQAnalyzerApplication
{
	/// <summary>
	/// DataDictionary, ContinuousMode, CurrentMeasurement, DependencyResolver, CtrlSynch and
	/// _scpiExtender are not declared here and come from ApplicationBase.
	/// </summary>
	public class IQAnalyzerApplication : Agilent.SA.Application.ApplicationBase
	{
		#region Constants

		/// <summary>
		/// Passed to CalcDataCompPeak in AddScpi as its first constructor argument.
		/// </summary>
		public const int MAX_NUM_OF_TRACE_INDEX = 50;

		public const double DIVS_TO_CENTER_FREQ_STEP = 1000;
		public const double MAX_CENTER_FREQ_STEP     = 1e9;
		public const double MIN_CENTER_FREQ_STEP     = 1000;
		public const double STEP_CENTER_FREQ_STEP    = 10000;
		public const double RPG_CENTER_FREQ_STEP     = 1000;

		#endregion

		#region Members

		/// <summary>
		/// Created in InitializeParameterSharing from the base class's _sharingTable, after both
		/// measurements exist.
		/// </summary>
		private ParameterSharing m_ParameterSharing;
		/// <summary>
		/// Filled lazily on the first Presetted event and reused after that.
		/// </summary>
		private System.Collections.Hashtable m_platformDB;

		/// <summary>
		/// Built by AddComplexSpectrum and handed to SetDefaultOrSelectedMeasurement as the default
		/// measurement.
		/// </summary>
		Agilent.SA.Measurements.ComplexSpectrum.ComplexSpectrumMeas					m_ComplexSpectrum;
		/// <summary>
		/// Built by AddWaveform right after the complex spectrum.
		/// </summary>
		Agilent.SA.Measurements.Waveform.IQAnalyzerWaveformMeas m_Waveform;

		private Agilent.SA.Application.CalcDataCompPeak m_calcDataCompPeak;
		private Agilent.SA.Measurements.CommonPreselectorCenter m_commonPreselCenter;

		/// <summary>
		/// Always registered as "Preselector Center", but a SCPI command is bound to it only when
		/// IoUtils.PreselScpiAvailable is true.
		/// </summary>
		private Keysight.SA.Data.ImmediateAction m_preselectorCenter;

		//Fast Capture
		private Agilent.SA.Application.FastCaptureCommon  m_FastCaptureCommon;
		/// <summary>
		/// Subscribed in InitializeDataObjects; a change to false releases fetches blocked on
		/// m_FastCaptureWait.
		/// </summary>
		private Keysight.SA.Data.IBooleanParameter		  m_fastCaptureActivated;
		/// <summary>
		/// Created signaled, reset by DoInit when a capture starts, and set again when
		/// FastCaptureActivated turns false.
		/// </summary>
		private    ManualResetEvent 					  m_FastCaptureWait;
		/// <summary>
		/// Set by InitFastCapture just before it calls DoInit, so that a DoInit from
		/// INITiate:FCAPture arms fast capture while an ordinary DoInit does not; cleared by the
		/// FastCaptureActivated handler.
		/// </summary>
		private    bool                                   m_InitFastCaptureCalled   = false;

		//Timer for warning Streaming Mode
		private System.Windows.Forms.Timer				  m_StreamingTimer;
		/// <summary>
		/// Fetched in InitializeDataObjects and used for the streaming advisory and the
		/// fast-capture error messages.
		/// </summary>
		private Agilent.SA.InstInterfaces.IMessageService m_messageService;

		private Agilent.SA.InstInterfaces.IModeMeasSwitchNotifier _modeMeasSwitchNotifier;
		/// <summary>
		/// Set by OnModeSwitched and cleared by the first DoStart that follows it.
		/// </summary>
		private bool _isModeSwitch;

		/// <summary>
		/// Read from assembly settings in SetupMacConnection; both measurements build their
		/// relation name from it.
		/// </summary>
		private string m_appVer;

		private Keysight.SA.Data.IDoubleParameter m_peakToMeanRatio;
		#endregion

		/// <summary>
		/// The switch notifier is only looked up here; listeners are added in PrepareResources and
		/// removed in ReleaseResources.
		/// </summary>
		public IQAnalyzerApplication()
		{
			ApplicationName = "IQAnalyzer";
			HelpContext = 3526;
			_modeMeasSwitchNotifier = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IModeMeasSwitchNotifier>();

			InitializeComponent();
		}

		/// <summary>
		/// Undoes the subscriptions made in InitializeDataObjects and InitializeEvents, and
		/// disposes the wait event and the timer. The two fields are nulled on both the disposing
		/// and finalizing paths before base.Dispose runs.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_FastCaptureWait != null)
				{
					m_FastCaptureWait.Dispose();
				}

				if (m_StreamingTimer != null)
				{
					// The handler is detached before Dispose so that no tick can reach
					// OnStreamingTimer_Tick once the timer is released.
					m_StreamingTimer.Tick -= OnStreamingTimer_Tick;
					m_StreamingTimer.Dispose();
				}

				if (m_fastCaptureActivated != null)
				{
					m_fastCaptureActivated.ValueChanged -= OnFastCaptureActivated_ValueChanged;
				}

				if (DataDictionary != null)
				{
					DataDictionary.Presetting -= DataDictionary_Presetting;
					DataDictionary.Presetted -= DataDictionary_Presetted;

					// Looked up again by key because no field holds it; the as-cast yields null
					// when the key is missing or of another type, and then nothing is detached.
					var digBusOut = DataDictionary["Digital Bus LVDS Out"] as Keysight.SA.Data.IBooleanParameter;
					if (digBusOut != null)
					{
						digBusOut.AfterValueChanged -= OnDigitalBusOutLvds_AfterValueChanged;
					}
				}
			}

			m_FastCaptureWait = null;
			m_StreamingTimer  = null;
			base.Dispose(disposing);
		}

		/// <summary>
		/// Creates the peak-to-average ratio parameter through the base class's SCPI extender, so
		/// it runs from the constructor after the base constructor has set that up.
		/// </summary>
		private void InitializeComponent()
		{
            m_peakToMeanRatio = Agilent.SA.Measurements.AttenParamFactory.CreatePeakToAverageRatio(_scpiExtender, 0, true);
		}

		/// <summary>
		/// The order matters. Data objects come first, so FastCaptureCommon exists before SCPI is
		/// added. SetupMacConnection must precede AddComplexSpectrum and AddWaveform, which read
		/// m_appVer. Parameter sharing and the center-frequency limits follow the measurements.
		/// DependencyResolver.Init runs only after every dependency info has been added.
		/// </summary>
		public override void Initialize( Agilent.SA.InstInterfaces.IApplicationInfo appInfo, String measName)
		{
			base.Initialize(appInfo, measName);

			InitializeDataObjects();
			SetupMacConnection();
			AddComplexSpectrum(m_appVer);
			AddWaveform(m_appVer);
			SetDefaultOrSelectedMeasurement(m_ComplexSpectrum, measName);
			InitializeParameterSharing();
			InitializeDataObjectByMode();
			InitializeEvents();
			AddDependencyInfos();
			DependencyResolver.Init();
			SetupExternalMixing();
		}

		private void SetupExternalMixing()
		{
			// Do not clip should not be affected by external mixing
			DataDictionary.NonClippingList.Add("Center Frequency");
		}
		/// <summary>
		/// Stores the ApplicationVersion assembly setting in m_appVer for the relation names built
		/// later.
		/// </summary>
		private void SetupMacConnection()
		{
			Agilent.SA.Application.AssemblySettings assemblySetting = new Agilent.SA.Application.AssemblySettings();
			m_appVer = assemblySetting["ApplicationVersion"];
		}


		/// <summary>
		/// Builds the complex-spectrum configuration. Fast capture, aux wideband, RF2 mmWave and
		/// external DIF are enabled unconditionally. External mixing, amplitude corrections and MP
		/// adapter corrections are enabled only when licensed or allowed by dictionary flags;
		/// otherwise they keep the config's own defaults.
		/// </summary>
		private void AddComplexSpectrum(string appVer)
		{
			Hashtable platformDB = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

			var mConfig  = new Xsa.Measurement.Core.MeasConfig();

			// SupportBBIQ is set only here; AddWaveform leaves it at the WaveformMeasConfig
			// default.
			mConfig.SupportBBIQ                = true;
			mConfig.UseAutoIFType			   = false;
			mConfig.UseExtGainBtsMs			   = false;
			mConfig.UseCFStep				   = false;
			mConfig.SupportFastCapture		   = true;
			mConfig.SupportAuxWB			   = true;
			mConfig.Support_RF2_Input_mmWave   = true;
			mConfig.SupportExtDif			   = true;
			mConfig.SupportExtDifAuto          = true;

			if (Agilent.SA.Utils.IoUtils.ExtMixerIsLicensed)
				mConfig.SupportExternalMixing = true;

			if ((bool)DataDictionary["AmpcorLLAllowed"])
				mConfig.SupportAmpcor = true;

			if ((bool)DataDictionary["MPAdapterAmpcorLLAllowed"])
				mConfig.SupportMPAdapterAmpcor = true;

			Agilent.SA.PlatformDatabase.ILoMapping loMapping = platformDB["LOMapping"] as Agilent.SA.PlatformDatabase.ILoMapping;
			// Platforms whose LO mapping reports spur avoidance get the phase-noise option table;
			// all others get None.
			mConfig.PhaseNoiseOptionTable = loMapping.HasSpurAvoidance ? Agilent.SA.Types.PNOMappingTable.PhaseNoiseOptions : Agilent.SA.Types.PNOMappingTable.None;

			this.m_ComplexSpectrum = new Agilent.SA.Measurements.ComplexSpectrum.ComplexSpectrumMeas(this, mConfig, Agilent.SA.Measurements.MeasMode.IQAnalyzer);
			// For an application version of "1.2", the relation name is "IQAnalyzer.1.2";
			// AddWaveform uses the same name.
			m_ComplexSpectrum.ConstructRelationWithMac("IQAnalyzer." + appVer);
            AddMeasurement(m_ComplexSpectrum);
		}

		/// <summary>
		/// Mirrors AddComplexSpectrum flag for flag, except for SupportBBIQ. The waveform
		/// measurement's constructor takes no MeasMode argument.
		/// </summary>
		private void AddWaveform(string appVer)
		{
			Hashtable platformDB = DataDictionary.SafeGet<Hashtable>("PlatformDatabase");

			var mConfig = new Xsa.Measurement.Core.WaveformMeasConfig();
			
			mConfig.UseAutoIFType = false;
			mConfig.UseExtGainBtsMs = false;
			mConfig.UseCFStep = false;
			mConfig.SupportFastCapture = true;
			mConfig.SupportAuxWB = true;
			mConfig.Support_RF2_Input_mmWave = true;
			mConfig.SupportExtDif = true;
			mConfig.SupportExtDifAuto = true;

			if (Agilent.SA.Utils.IoUtils.ExtMixerIsLicensed)
				mConfig.SupportExternalMixing = true;

			if ((bool)DataDictionary["AmpcorLLAllowed"])
				mConfig.SupportAmpcor = true;

			if ((bool)DataDictionary["MPAdapterAmpcorLLAllowed"])
				mConfig.SupportMPAdapterAmpcor = true;

			Agilent.SA.PlatformDatabase.ILoMapping loMapping = platformDB["LOMapping"] as Agilent.SA.PlatformDatabase.ILoMapping;
			mConfig.PhaseNoiseOptionTable = loMapping.HasSpurAvoidance ? Agilent.SA.Types.PNOMappingTable.PhaseNoiseOptions : Agilent.SA.Types.PNOMappingTable.None;

			this.m_Waveform = new Agilent.SA.Measurements.Waveform.IQAnalyzerWaveformMeas(this, mConfig);
			m_Waveform.ConstructRelationWithMac("IQAnalyzer." + appVer);
            AddMeasurement(m_Waveform);
		}

		#region Add data objects

		/// <summary>
		/// Registers the mode's own parameters and prepares fast capture. It then adds state
		/// factories while the manager is in scope, sets IF-path and fast-capture relations, and
		/// starts or stops the streaming timer to match the current digital-bus state.
		/// </summary>
		private void InitializeDataObjects()
		{
			m_messageService = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IMessageService>();

            //by default - ON 
            ContinuousMode.Value = true;
            // Marks continuous mode as both saved and recalled with instrument state.
            ContinuousMode.SaveRecallType = Agilent.SA.Serialize.SaveRecallType.BothSaveRecall;

            Keysight.SA.Data.IEnumParameter externalGainValueSelectionParam = new Keysight.SA.Data.EnumParameter<Agilent.SA.Types.ExtGain>(false, null);
            externalGainValueSelectionParam.Key = "ExternalGainValueSelection";
            // The chained assignment sets Value and DefaultValue to None, so a preset and the
            // initial state agree; DoStart forces the value to None again.
            externalGainValueSelectionParam.Value = externalGainValueSelectionParam.DefaultValue = Agilent.SA.Types.ExtGain.None;
            externalGainValueSelectionParam.SaveRecallType = Agilent.SA.Serialize.SaveRecallType.BothSaveRecall;
            DataDictionary.Add( "ExternalGainValueSelection", externalGainValueSelectionParam);

            this.m_preselectorCenter = new Keysight.SA.Data.ImmediateAction();
            DataDictionary.Add("Preselector Center", m_preselectorCenter);
            if (Agilent.SA.Utils.IoUtils.PreselScpiAvailable)
                _scpiExtender.SetImmediateActionCommand(m_preselectorCenter, Agilent.SA.Measurements.ScpiStrings.SensPowRfPcen);

			// Setup FastCaptureCommon so it is ready to go before SCPI is added.
			m_FastCaptureCommon = new Agilent.SA.Application.FastCaptureCommon(DataDictionary, GetArrayManager<float>());

			// Must follow the FastCaptureCommon construction above; PrepareResources repeats this
			// call on each resource preparation.
			PrepareFastCapture();

			// Add State Factories to the front panel manager
			using (var manager = new Agilent.SA.Application.StateFactoryManager(this.DataDictionary, _scpiExtender))
			{
				// The using block disposes the manager once all factories are added.
				manager.Add(new Agilent.SA.IQAnalyzerApplication.IQAIFPathSelectionStateFactory(this.DataDictionary), true);
				manager.Add(new Agilent.SA.Measurements.ModeTriggerParamFactory(this.DataDictionary, _scpiExtender), true);
                // The fast-capture factory receives true when the hardware is present or can be
                // added by upgrade, and false otherwise.
                manager.Add(new Agilent.SA.Application.FastCaptureStateFactory(DataDictionary, Agilent.SA.Application.FastCaptureCommon.IsFastCaptureHWAvailable(DataDictionary) || Agilent.SA.Application.FastCaptureCommon.IsFastCaptureAvailableForUpgrade(DataDictionary)), true);
				if( Agilent.SA.Utils.IoUtils.IsIfioAsRfio)
				{
					// Added only on hardware where IoUtils.IsIfioAsRfio is true.
					manager.Add(new Agilent.SA.Measurements.InternalCenterFreqStateFactory(this.DataDictionary), true);
				}
			}

			//data dictionary relations.
			Keysight.SA.Data.IEnumParameter ifPath = DataDictionary.SafeGet<Keysight.SA.Data.IEnumParameter>("IFPathMode");
			// Value and default are both set to Auto, so a preset returns the IF path to Auto;
			// DoStart may override this after a mode switch.
			ifPath.Value = ifPath.DefaultValue = Agilent.SA.Types.IFPathMode.Auto;

			m_fastCaptureActivated = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("FastCaptureActivated");
			m_fastCaptureActivated.ValueChanged += OnFastCaptureActivated_ValueChanged;
			// A ManualResetEvent stays signaled until Reset and releases every waiter at once when
			// Set.
			m_FastCaptureWait = new ManualResetEvent(true);

			var disableAdjustMinClip = new Keysight.SA.Data.BooleanParameter();
			disableAdjustMinClip.Key = "DisableAdjustMinClip";
			disableAdjustMinClip.Value = disableAdjustMinClip.DefaultValue = true;
			DataDictionary.Add("DisableAdjustMinClip", disableAdjustMinClip);

			//Streamming timer for Digital Bus LVDS Out
			if (m_StreamingTimer == null)
			{
				m_StreamingTimer = new System.Windows.Forms.Timer();
				// 60000 ms gives one advisory per minute while streaming is on.
				m_StreamingTimer.Interval = 60000;
				m_StreamingTimer.Tick += OnStreamingTimer_Tick;
				// The timer starts stopped; the digital-bus handler decides whether it runs.
				m_StreamingTimer.Stop();
			}

			var digitalBusOut = DataDictionary["Digital Bus LVDS Out"] as Keysight.SA.Data.IBooleanParameter;
			if (digitalBusOut != null)
			{
				digitalBusOut.AfterValueChanged += OnDigitalBusOutLvds_AfterValueChanged;
				// Calling the handler once syncs the timer with the current value. For example, if
				// the bus output is already on at startup, the timer starts without waiting for a
				// change.
				OnDigitalBusOutLvds_AfterValueChanged(this, EventArgs.Empty);
			}
		}

		#endregion

		private void InitializeEvents()
		{
			DataDictionary.Presetting += new EventHandler(DataDictionary_Presetting);
			DataDictionary.Presetted += new EventHandler(DataDictionary_Presetted);
		}

		/// <summary>
		/// Runs before a preset. It re-enables the electrical attenuator state, then resets the
		/// fast-capture block-size maximum from the platform database.
		/// </summary>
		private void DataDictionary_Presetting(object sender, EventArgs e)
		{
			// The atten state was made disabled as a special case for IQA (default is enabled)
			var elecAttenState = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("Electrical Atten State");
			elecAttenState.Enabled = true;
			RestoreInitialValue();
		}

		/// <summary>
		/// Runs after a preset. A PreampMaxFreq of exactly 0 means no preamp. For example, with 0,
		/// both preamp parameters are disabled and carry the English no-preamp message. With any
		/// other value, their enabled state is left alone and only their disabled message is set to
		/// the localized auto-not-allowed text.
		/// </summary>
		private void DataDictionary_Presetted(object sender, EventArgs e)
		{
			var elecAttenState = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("Electrical Atten State");

			if (m_platformDB == null)
			{
				m_platformDB = DataDictionary.SafeGet<System.Collections.Hashtable>("PlatformDatabase");
			}
			double platformMaxPreampFreq = (double)m_platformDB["PreampMaxFreq"];
			bool preampAvailable = true;
			if (platformMaxPreampFreq == 0)
			{
				preampAvailable = false;
			}

			var internalPreampState = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("Internal Preamp");
			var internalPreampBand  = DataDictionary.SafeGet<Keysight.SA.Data.IEnumParameter>("Internal Preamp Band");

			if (!preampAvailable)
			{
				internalPreampState.Enabled = false;
				internalPreampBand.Enabled = false;
				internalPreampState.DisabledErrorMessage = Agilent.SA.Application.ApplicationResourceHelper.GetEnglishMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.NoPreamp);
				internalPreampBand.DisabledErrorMessage = Agilent.SA.Application.ApplicationResourceHelper.GetEnglishMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.NoPreamp);
			}
			else
			{
				internalPreampState.DisabledErrorMessage = Agilent.SA.Application.ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.AutoNotAllowed);
				internalPreampBand.DisabledErrorMessage = Agilent.SA.Application.ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.AutoNotAllowed);
			}

		}

		/// <summary>
		/// Applies the platform block-size maximum before the base class applies the recalled
		/// values.
		/// </summary>
		protected override void RecallingState(Hashtable data)
		{
			RestoreInitialValue();
			base.RecallingState(data);
		}

		/// <summary>
		/// Copies the platform's FastCaptureBlockSizeMax entry into the FastCaptureBlockSize
		/// parameter's MaxValue; the entry is unboxed as a long.
		/// </summary>
		private void RestoreInitialValue()
		{
			var PlatformDB = DataDictionary.SafeGet<System.Collections.Hashtable>("PlatformDatabase");
			var fastCaptureBlockSize = DataDictionary.SafeGet<Keysight.SA.Data.IInt64Parameter>("FastCaptureBlockSize");
			fastCaptureBlockSize.MaxValue = (long)PlatformDB["FastCaptureBlockSizeMax"];
		}

		#region Parameter Sharing

		/// <summary>
		/// Needs _sharingTable from the base class and both measurements already added, so
		/// Initialize calls it after AddWaveform.
		/// </summary>
		private void InitializeParameterSharing()
		{
			m_ParameterSharing = new ParameterSharing(this, _sharingTable);

			m_ParameterSharing.AddCommonParams();
		}

		#endregion

		private void InitializeDataObjectByMode()
		{
			// The center frequency that both measurements share takes the platform's frequency range.
			Keysight.SA.Data.IFrequencyParameter centerFreq = DataDictionary.SafeGet<Keysight.SA.Data.IFrequencyParameter>("Center Frequency");
			centerFreq.MaxValue = GetCfMax();
			centerFreq.MinValue = GetCfMin();
		}

        /// <summary>
        /// Delegates to InputFreqSetParameter, which reads the platform's maximum frequency from
        /// the data dictionary.
        /// </summary>
        private double GetCfMax()
        {
            return Keysight.SA.Data.InputFreqSetParameter.LookupPlatformMaxFrequency(DataDictionary);
        }

        /// <summary>
        /// The lower-limit counterpart of GetCfMax.
        /// </summary>
        private double GetCfMin()
        {
            return Keysight.SA.Data.InputFreqSetParameter.LookupPlatformMinFrequency(DataDictionary);
        }

		#region SCPI

		/// <summary>
		/// Adds the IF-path commands before the base tree, then the init/pause/resume commands and
		/// the compressed-peak commands. It binds INITiate:FCAPture to InitFastCapture, the
		/// fast-capture abort to DoAbort, and the fast-capture query to FetchFastCaptureCommand.
		/// </summary>
		protected override void AddScpi(Keysight.Ccl.Api.UI.Scpi.ScpiTree theTree)
		{
			var ifPathScpi = new Agilent.SA.Measurements.IFPathScpi(DataDictionary);
			ifPathScpi.AddScpi(theTree);

			base.AddScpi(theTree);
			AddInitPauResCommands(theTree);

			// add SCPI's
			m_calcDataCompPeak = new Agilent.SA.Application.CalcDataCompPeak(MAX_NUM_OF_TRACE_INDEX, true, this);
			m_calcDataCompPeak.AddScpi( theTree);

			//add FastCaptureCommon command INITiate:FCAPture 
			var appScpiBuilder = new Agilent.SA.Measurements.ApplicationScpiBuilder(theTree, DataDictionary);
			appScpiBuilder.AddInitFCapCommand(new Action<Keysight.Ccl.Api.UI.Scpi.OverlappedOperationEvent>(InitFastCapture));
			appScpiBuilder.AddAbortFCapCommand(new Action(DoAbort));

			var fastCaptureScpi = new Agilent.SA.Application.FastCaptureScpi(DataDictionary);
			fastCaptureScpi.OnFCAPtureQuery += FetchFastCaptureCommand;
			fastCaptureScpi.ConnectScpi( theTree);
		}

		#endregion

		/// <summary>
		/// Before base.DoStart, enables only the preamp external gain, disables the MS and BTS gain
		/// and loss parameters, and forces both external-gain selectors to None. Any parameter that
		/// is missing or of another type is skipped by the as-cast. After the base start, it turns
		/// amplitude corrections on and handles a pending mode switch.
		/// </summary>
		protected override void DoStart()
		{
			var extGainPreampDbParm = DataDictionary["ExtGainPreampDb"] as Keysight.SA.Data.IRelativeAmplitudeParameter;
			if (extGainPreampDbParm != null)
			{
				extGainPreampDbParm.Enabled = true;
			}
			var extGainMsDbParm = DataDictionary["ExtGainMsDb"] as Keysight.SA.Data.IRelativeAmplitudeParameter;
			if (extGainMsDbParm != null)
			{
				extGainMsDbParm.Enabled = false;
			}
			var extGainBtsDbParm = DataDictionary["ExtGainBtsDb"] as Keysight.SA.Data.IRelativeAmplitudeParameter;
			if (extGainBtsDbParm != null)
			{
				extGainBtsDbParm.Enabled = false;
			}
			var extGainMsLossDbParm = DataDictionary["ExtGainMsLossDb"] as Keysight.SA.Data.IRelativeAmplitudeParameter;
			if (extGainMsLossDbParm != null)
			{
				extGainMsLossDbParm.Enabled = false;
			}
			var extGainBtsLossDbParm = DataDictionary["ExtGainBtsLossDb"] as Keysight.SA.Data.IRelativeAmplitudeParameter;
			if (extGainBtsLossDbParm != null)
			{
				extGainBtsLossDbParm.Enabled = false;
			}

			// For IQ Analyzer, no external gain is used.
			Keysight.SA.Data.IEnumParameter extGainEnumParam = DataDictionary["ExtGainEnum"] as Keysight.SA.Data.IEnumParameter;
			if (extGainEnumParam != null)
			{					
				extGainEnumParam.Value = Agilent.SA.Types.ExtGain.None;
			}

			Keysight.SA.Data.IEnumParameter externalGainValueSelectionParam = DataDictionary["ExternalGainValueSelection"] as Keysight.SA.Data.IEnumParameter;
			if (externalGainValueSelectionParam != null)
			{					
				externalGainValueSelectionParam.Value = Agilent.SA.Types.ExtGain.None;
			}

			base.DoStart();

			// a few things need to happen with the state between start and when the measurement finishing initializing before SCPI MEASure? requests are allowed...
			base.SetAmplitudeCorrectionStates(true);

			// MP adapter correction parameters are enabled only when the platform flag allows
			// them; DoStop disables the same set.
			bool mpAdapterLLAllowed = (bool)DataDictionary["MPAdapterAmpcorLLAllowed"];
			if (mpAdapterLLAllowed)
			{
				Keysight.SA.Data.IBooleanParameter mpAdapterAmpcorApplyCorrections = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("MPAdapterAmpcorApplyCorrections");
				mpAdapterAmpcorApplyCorrections.Enabled = true;
				Keysight.SA.Data.IBooleanParameterArray mpAdapterAmpcorState = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameterArray>("MPAdapterAmpcorState");
				// Enables every element of the state array, from index 0 up to Size - 1.
				for (int i = 0; i < mpAdapterAmpcorState.Size; i++)
					mpAdapterAmpcorState[i].Enabled = true;
			}

			if (_isModeSwitch)
			{
				// The flag is cleared before the checks, so only the first start after a switch
				// can change the IF path.
				_isModeSwitch = false;
				if (DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("ExternalDifReady").Value)
				{
					var combinedIfOut = DataDictionary.SafeGet<Keysight.SA.Data.IEnumParameter<Agilent.SA.Types.AuxIFOutMode>>("Combined IF Out").Value;
					// If this is after a mode switch, and Combined IF is on, override the selection with IFIO Outp.
					if (combinedIfOut != Agilent.SA.Types.AuxIFOutMode.Off)
					{
						Keysight.SA.Data.IEnumParameter ifPath = DataDictionary.SafeGet<Keysight.SA.Data.IEnumParameter>("IFPathMode");
						// For example, after a switch with ExternalDifReady true and Combined IF
						// Out set to anything other than Off, both the value and the default
						// become IFIOOut, so a later preset keeps that path.
						ifPath.Value = ifPath.DefaultValue = Agilent.SA.Types.IFPathMode.IFIOOut;
					}
				}
			}
		}

		/// <summary>
		/// Reverses DoStart. It turns amplitude corrections off, disables the MP adapter correction
		/// parameters, and clears the external DIF parameters before the base stop runs.
		/// </summary>
		protected override void DoStop()
		{
			base.SetAmplitudeCorrectionStates(false);

			bool mpAdapterLLAllowed = (bool)DataDictionary["MPAdapterAmpcorLLAllowed"];
			if (mpAdapterLLAllowed)
			{
				Keysight.SA.Data.IBooleanParameter mpAdapterAmpcorApplyCorrections = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("MPAdapterAmpcorApplyCorrections");
				mpAdapterAmpcorApplyCorrections.Enabled = false;
				Keysight.SA.Data.IBooleanParameterArray mpAdapterAmpcorState = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameterArray>("MPAdapterAmpcorState");
				for (int i = 0; i < mpAdapterAmpcorState.Size; i++)
					mpAdapterAmpcorState[i].Enabled = false;
			}

			Agilent.SA.Measurements.ExternalDifStateHelpers.CleanupExtDifParams(DataDictionary);

			base.DoStop();
		}

		public override void PrepareMeasurement()
		{
			// Reassigning the parameter its own value triggers its change handling without
			// altering the setting.
			Keysight.SA.Data.IBooleanParameter ifPathAuto = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("IFPathModeAuto");
			bool ifPathIsAuto = ifPathAuto.Value;
			ifPathAuto.Value = ifPathIsAuto; // hit value changed

			// if this app has added a FastCaptureControlStateFactory which has 'disable fast capture since we're in 2 meas mode' behavior, clear the z buffer here to 'correctly'
			// indicate to the user that fast capture is disabled for the time being, immediately upon entering 2 meas mode, instead of appearing to have the trace
			// disabled until the first measurement cycle in 2 meas mode has completed.
			Agilent.SA.Instrument.Shared.Utils.ListValueUtil.Fill<float>(Agilent.SA.Application.FastCaptureCommon.FastCaptureBuffer, -999f);
			
			base.PrepareMeasurement();
		}

		/// <summary>
		/// The base class prepares first. Fast capture is then prepared again, guarded because the
		/// common object is created only in InitializeDataObjects. Mode and measurement
		/// notifications share one handler, and ReleaseResources removes both.
		/// </summary>
		public override void PrepareResources()
		{
			base.PrepareResources();
            if (m_FastCaptureCommon != null)
            {
                PrepareFastCapture();
			}

			_modeMeasSwitchNotifier.AddListener(Agilent.SA.InstInterfaces.NotificationCategory.Mode, OnModeSwitched);
			_modeMeasSwitchNotifier.AddListener(Agilent.SA.InstInterfaces.NotificationCategory.Measurement, OnModeSwitched);
		}

		public override void ReleaseResources()
		{
			base.ReleaseResources();
			_modeMeasSwitchNotifier.RemoveListener(Agilent.SA.InstInterfaces.NotificationCategory.Mode, OnModeSwitched);
			_modeMeasSwitchNotifier.RemoveListener(Agilent.SA.InstInterfaces.NotificationCategory.Measurement, OnModeSwitched);
		}

		private void PrepareFastCapture()
		{
			// Set up the member variable that gets used later
			m_FastCaptureCommon.PrepareResources();
		}

		/// <summary>
		/// Only records the switch; DoStart does the work on the next start.
		/// </summary>
		private void OnModeSwitched()
		{
			_isModeSwitch = true;
		}

		/// <summary>
		/// Marks each measurement's dictionary as recalling for the whole recall. It rewrites the
		/// recalled IQAnalyzer IF path to the next widest available path with full bandwidth, runs
		/// the base recall, and then clears the recalling marks.
		/// </summary>
		public override void RecallState(Hashtable data)
		{
			foreach (var meas in this.Measurements)
			{
				Agilent.SA.Measurements.IFPathStateHelpers.SetRecallingState(meas.Value.DataDictionary, true);
			}

			var ifPathAuto = DataDictionary["IFPathModeAuto"] as Keysight.SA.Data.IBooleanParameter;

			var dataIqAnalysis = (Hashtable) data["IQAnalyzer"];

			// The rewrite happens only when the live auto parameter exists and the recalled table
			// holds both IF-path entries; otherwise the data passes to the base recall unchanged.
			if (ifPathAuto != null && dataIqAnalysis != null && dataIqAnalysis["IFPathModeAuto"] != null
				&& dataIqAnalysis["IFPathMode"] != null)
			{
				bool iqaSideIsAuto = (bool)dataIqAnalysis["IFPathModeAuto"];
				Agilent.SA.Types.IFPathMode iqaIfPath = (Agilent.SA.Types.IFPathMode)dataIqAnalysis["IFPathMode"];
				// For IQA, force an explicit IFPATH value to the next widest available path
				// (in this case, one that has wideband clock, BB digitization, 1Hz input BW (and FFT acquisition))
				Agilent.SA.Types.IFPathMode newIQAIfPathToUse = Agilent.SA.Measurements.IFPathStateHelpers.GetNextWidestAvailablePathWithFullBW(DataDictionary, iqaIfPath);
				// The new path is written back into the recalled table as an int.
				dataIqAnalysis["IFPathMode"] = (int)newIQAIfPathToUse;
			}
			base.RecallState(data);

			foreach (var meas in this.Measurements)
			{
				Agilent.SA.Measurements.IFPathStateHelpers.SetRecallingState(meas.Value.DataDictionary, false);
			}
		}

		#region DependencyInfo

		/// <summary>
		/// Registers amplitude-correction and MP-adapter-correction dependencies, the fast-capture
		/// availability, length, block-size, pointer and data-format rules, external DIF readiness
		/// and signal input port. Initialize calls DependencyResolver.Init after this method. The
		/// method is virtual so subclasses can register more.
		/// </summary>
		protected virtual void AddDependencyInfos()
		{
			DependencyResolver.Add(new Common.DR.PureSuperiorDepInfo(DataDictionary, "AmpcorTableEditorState", false));
			DependencyResolver.Add(new Agilent.SA.Measurements.CorrectionStateDepInfo(DataDictionary));
			DependencyResolver.Add(new Common.DR.PureSuperiorDepInfo(DataDictionary, "MPAdapterAmpcorTableEditorState", false));
			DependencyResolver.Add(new Agilent.SA.Measurements.MPAdapterCorrectionStateDepInfo(DataDictionary));

			DependencyResolver.Add(new Agilent.SA.Application.FastCaptureAvailableDepInfo(DataDictionary));
			DependencyResolver.Add(new IQAFastCaptureLengthDepInfo(DataDictionary, this));
			DependencyResolver.Add(new Agilent.SA.Application.FastCaptureBlockSizeDepInfo(DataDictionary));
			DependencyResolver.Add(new Agilent.SA.Application.FastCapturePointerDepInfo(DataDictionary));
			DependencyResolver.Add(new Agilent.SA.Application.FastCaptureDataFormatDepInfo(DataDictionary));
			DependencyResolver.Add(new Agilent.SA.Measurements.ExternalDifReadyDepInfo(DataDictionary));
            
            DependencyResolver.Add(new Agilent.SA.Measurements.SignalInputPortDepInfo(DataDictionary));
        }


		#endregion // DependencyInfo

		#region Digital Bus LVDS Out Streaming Mode
		/// <summary>
		/// Starts the advisory timer when the bus output turns on and stops it when it turns off;
		/// if the parameter is absent, nothing happens.
		/// </summary>
		private void OnDigitalBusOutLvds_AfterValueChanged(object sender, EventArgs e)
		{
			var digitalBusOut = DataDictionary["Digital Bus LVDS Out"] as Keysight.SA.Data.IBooleanParameter;
			if (digitalBusOut != null)
			{
				if (digitalBusOut.Value)
				{
					m_StreamingTimer.Start();
				}
				else
				{
					m_StreamingTimer.Stop();
				}
			}
		}

		/// <summary>
		/// Stopping before posting and starting afterwards restarts the interval, so the next
		/// advisory comes a full minute after this one.
		/// </summary>
		private void OnStreamingTimer_Tick(object sender, EventArgs e)
		{
			m_StreamingTimer.Stop();
			m_messageService.PostAdvisoryMsg("Digital bus (streaming) is on");
			m_StreamingTimer.Start();
		}
		#endregion

		#region Fast Capture
		/// <summary>
		/// Handles INITiate:FCAPture. It first checks that the current measurement supports fast
		/// capture and that the FastCaptureAvailable parameter is true. On either failure it posts
		/// an error, sets the overlapped event so the SCPI caller is not left waiting, and returns.
		/// On success it runs one armed, single, non-averaged acquisition and then pauses.
		/// </summary>
		public virtual void InitFastCapture(Keysight.Ccl.Api.UI.Scpi.OverlappedOperationEvent overlappedOperationEvent)
		{
			Agilent.SA.Application.FastCaptureCommon.TraceWritelineIf("START IQAnalyzerApplication.InitFastCapture", Thread.CurrentThread);

			var currentMeasurment = CurrentMeasurement as Agilent.SA.Application.MeasurementBase;

			// Can't do this via Check() on the Scpi node, whose purpose seems to be only for FastCaptureAvailable check. Perhaps this should take the place or supplement that logic, though.
			Keysight.SA.Data.IBooleanParameter fastCaptureAvailable = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("FastCaptureAvailable");

			// Check for availability for this type of measurement.
			if (!currentMeasurment.MeasConfig.SupportFastCapture)
			{
				//error - "Fast Capture not available for this measurement"
				m_messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.FcUnavailableMeas);

				if (overlappedOperationEvent != null)
				{
					overlappedOperationEvent.Set();
				}
				return;
			}

			if (!fastCaptureAvailable.Value)
			{
				// Picks the error message. If the hardware is not active but present, the message
				// asks for the right IF path or input port; if it is absent, FcNotIfPath is
				// posted. If the hardware is active but capture is unavailable, FcNotBalUn is
				// posted.
				if (!Agilent.SA.Application.FastCaptureCommon.IsFastCaptureHWActive(currentMeasurment.DataDictionary))
				{
					if (Agilent.SA.Application.FastCaptureCommon.IsFastCaptureHWAvailable(currentMeasurment.DataDictionary))
						m_messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.HardwareMissing, "Select correct IF Path or Input Port");	// Only case when this matters
					else
						m_messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.HardwareMissing, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.FcNotIfPath);
				}
				else
				{
					m_messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.HardwareMissing, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.FcNotBalUn);
				}
				if (overlappedOperationEvent != null)
				{
					overlappedOperationEvent.Set();
				}

				return;
			}

			m_InitFastCaptureCalled = true;
			Keysight.SA.Data.IInt64Parameter fastCapturePointer = DataDictionary.SafeGet<Keysight.SA.Data.IInt64Parameter>("FastCapturePointer");
			// Resets the capture pointer to the start of the buffer before the acquisition.
			fastCapturePointer.Value = 0;
			CurrentMeasurement.AverageState.Value = false;
			// Switches to single mode with averaging and auto-align off, so that DoInit performs
			// one acquisition.
			ContinuousMode.Value = false;
			DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("Auto Align Allowed").Value = false;
			Agilent.SA.Application.FastCaptureCommon.TraceWritelineIf("START IQAnalyzerApplication.InitFastCapture.DoInit()", Thread.CurrentThread);
			DoInit(overlappedOperationEvent);
			Agilent.SA.Application.FastCaptureCommon.TraceWritelineIf("END IQAnalyzerApplication.InitFastCapture.DoInit()", Thread.CurrentThread);
			// DoInit has just set this to true, so setting it false raises the change handler,
			// which signals m_FastCaptureWait and clears m_InitFastCaptureCalled.
			m_fastCaptureActivated.Value = false;
			Agilent.SA.Application.FastCaptureCommon.TraceWritelineIf("START IQAnalyzerApplication.InitFastCapture.DoPause()", Thread.CurrentThread);
			DoPause();
			Agilent.SA.Application.FastCaptureCommon.TraceWritelineIf("END IQAnalyzerApplication.InitFastCapture.DoPause()", Thread.CurrentThread);
		}

		/// <summary>
		/// Aborts any running acquisition first. When fast capture was requested, it activates
		/// capture and resets the wait event so fetches block. Initiation and the overlapped-event
		/// signal happen under CtrlSynch, so the SCPI caller is released once the measurement has
		/// started rather than finished.
		/// </summary>
		public override void DoInit(Keysight.Ccl.Api.UI.Scpi.OverlappedOperationEvent overlappedOperationEvent)
		{
			CurrentMeasurement.Abort();
			if (m_InitFastCaptureCalled)
			{
				m_fastCaptureActivated.Value = true;
				m_FastCaptureWait.Reset();
			}

			lock (CtrlSynch)
			{
				CurrentMeasurement.InitiateMeasurement();

				if (overlappedOperationEvent != null)
				{
					overlappedOperationEvent.Set();
				}
			}
			// The wait happens outside the lock, so other users of CtrlSynch are not held up for
			// the length of the measurement.
			CurrentMeasurement.WaitMeasureDone();
		}

		/// <summary>
		/// When fast capture is unavailable, it posts a data-stale error and returns a one-element
		/// NaN list instead of capture data.
		/// </summary>
		protected Keysight.Ccl.Api.UI.ListValue FetchFastCaptureCommand()
		{
			Keysight.SA.Data.IBooleanParameter fcAvailable = DataDictionary.SafeGet<Keysight.SA.Data.IBooleanParameter>("FastCaptureAvailable");
			if (fcAvailable.Value)
			{
				// Blocks the fetch until fast capture deactivates. The event is created set, reset
				// when a capture starts in DoInit and set again when FastCaptureActivated turns
				// false, so a fetch issued during capture waits for that capture to end and a fetch
				// before any capture does not wait.
				m_FastCaptureWait.WaitOne();
				var currentMeasurment = CurrentMeasurement as Agilent.SA.Application.MeasurementBase;
				Keysight.Ccl.Api.UI.ListValue listValue = currentMeasurment.GetFastCaptureData();
				return listValue;
			}
			else
			{
				m_messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.DataCorruptOrStale, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.CmdOwsError);
				return Agilent.SA.Utils.ArrayUtil.SingleNaN();
			}
		}

		/// <summary>
		/// Only a change to false has an effect: it releases blocked fetches and disarms the next
		/// DoInit.
		/// </summary>
		private void OnFastCaptureActivated_ValueChanged(object sender, EventArgs e)
		{
		 	if (!m_fastCaptureActivated.Value)
		 	{
		 		m_FastCaptureWait.Set();
				m_InitFastCaptureCalled = false;
		 	}
		}
		#endregion
	}
}
