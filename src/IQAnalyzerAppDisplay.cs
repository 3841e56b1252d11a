using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.AppCommon;
using Agilent.SA.Applications;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Measurements.ComplexSpectrum;
using Agilent.SA.Measurements.Waveform;
using Agilent.SA.Types;

namespace Agilent.SA.IQAnalyzerApplication
{
    /// <summary>
    /// This is the user interface to the IQAnalyzer appplication.
    /// </summary>
    public class IQAnalyzerAppDisplay : ApplicationView
    {
        private System.ComponentModel.Container components;

        #region Constructor and Methods

        /// <summary>
        /// Used to instantiate the IQAnalyzer display object.
        /// </summary>
        /// <param name="theStyle"> The Style of the Agilent Instrument that the
        /// display object resides in.</param>
        /// <param name="theApp"> The object that represents the Application that
        /// may be used by other Agilent Instruments.</param>
        public IQAnalyzerAppDisplay(Agilent.SA.InstInterfaces.InstrumentStyle theStyle, Agilent.SA.Application.IApplication theApp) : base(theStyle, theApp)
        {
            //
            // Required method for Designer support
            //
            InitializeComponent();

            // Export Panel
            CreateExportPanel();
            CreateImportPanel();
            CreateMeasurementDisplay();
            InitializeRecallSoftPanel();
        }

        /// <summary>
        /// Used to instantiate the IQAnalyzer display object.
        /// </summary>
        public IQAnalyzerAppDisplay()
        {
            //
            // Required method for Designer support
            //
            InitializeComponent();
        }
        #endregion

        #region Dispose and display initialization

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) 
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }       

        /// <summary>
        /// Initializes all the application's forms. This method is called be the constructor.
        /// DO NOT EDIT THIS METHOD'S CONTENTS IN THE CODE EDITOR.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
			this.ClientSize = new System.Drawing.Size(292, 266);
			this.Name = "IQAnalyzerAppDisplay";
			this.Text = "Form1";
		}

        private void CreateExportPanel()
        {
            ISaveRecallUI iSaveRecall = (ISaveRecallUI)InstrumentServiceProvider.GetService<ISaveRecallService>();

            SoftPanel mySoappExportPanel = new SoappExportPanel(this.DataDictionary, this.Application, true);

            iSaveRecall.Register(SaveRecallPanelType.Export, _application.Name, mySoappExportPanel);
        }        

        private void CreateImportPanel()
        {
            bool ampcorAllowed = (bool)this._dataDictionary["AmpcorLLAllowed"];

            if (ampcorAllowed)
            {
                ISaveRecallUI iSaveRecall = (ISaveRecallUI)InstrumentServiceProvider.GetService<ISaveRecallService>();
                ImportDataBasePanel mySoappImportPanel = new ImportDataBasePanel(this.DataDictionary);
                mySoappImportPanel.InputCorrectionButton.Visible = true;  //display the input correction button in the file panel list
                if (mySoappImportPanel.OneOfNButtonList.Count == 1)
                    mySoappImportPanel.OneOfNButtonList.Clear();
                iSaveRecall.Register(SaveRecallPanelType.Import, _application.Name, mySoappImportPanel);
            }
        }
        #endregion

        #region Measurement Handling
        //Method will add all views when the display class is created.
        private void CreateMeasurementDisplay()
        {
            if (this.Application != null)
            {
                IMeasurement specMeas = this.Application.GetMeasurement("SPEC");
                if (specMeas != null)
                {
                    AddView(specMeas, typeof(Agilent.SA.Measurements.ComplexSpectrum.ComplexSpectrumViewContainer), null);
                }

                IMeasurement waveformMeas = this.Application.GetMeasurement("WAV");
                if (waveformMeas != null)
                {
                    AddView(waveformMeas, typeof(Agilent.SA.Measurements.Waveform.IQAnalyzerWaveformViewContainer), null);
                }

				// ensure active displayed at activation
				if (_currentMeasView != null)
				{
					// triggers setactivemeasurement behavior
					this.ActiveMeasurementView = (IMeasurementViewContainer)_currentMeasView;
				}
			}
        }  

		private delegate void MeasChangeDelegate();
        #endregion

        private void InitializeRecallSoftPanel()
        {
            RecallPanel recallPanel = PanelBase.AppPanelProvider[typeof(RecallPanel)] as RecallPanel;

            if (recallPanel != null)
            {
                recallPanel.TraceUpdateButton.Visible = false;//User cannot update the Defaultvalue of SpectrumTrace1
                //Don't confuse the users with the list associated to the button.
                //Diaplay the All STATE files that can be recalled.
                recallPanel.StateButton.SupplementalText = "";
            }
        }

        #region "display"

        //Calling every time the mode setup is on.
        protected override void ProcessModeSetup()
        {
            //if mode setup on the panel with applications measurement must be displayed instead of mode setup
            PanelBase.SetContext(new SoftPanelActivationInfo(typeof(ModeSetupPanelInfoIFPath),
                                                                new object[] { new EventHandler(OnModeSetupPanel) }
                                                                ));


        }

        private void OnModeSetupPanel(object sender, EventArgs ea)
        {
            ModeSetupPanelBaseInfo modeSetupPanelInfo = sender as ModeSetupPanelBaseInfo;

            if (modeSetupPanelInfo != null)
            {
                modeSetupPanelInfo.HelpContext = 5005; 
            }
        }



        internal void CurrentMeasurementChanged()
        {
         
        }

        #endregion



    }
}
