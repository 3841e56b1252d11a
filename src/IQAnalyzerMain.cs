/*
 * Starts the IQ analyzer program. Main passes the program type and the form type to the shared
 * DoMain startup. When the form loads, it starts the IQAnalyzerApplication under the name
 * "IQAnalyzer". The form also builds an iScreen-style display around that application.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Agilent.SA.InstInterfaces;
using Agilent.Sa.SystemBase;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Agilent.SA.Application;

namespace Agilent.SA.IQAnalyzerApplication
{
    class IQAnalyzerAppMain : ApplicationMainBase
    {
        [STAThread]
        static void Main(string[] args)
        {
            ApplicationMainBase.DoMain<IQAnalyzerAppMain, IQAnalyzerMainForm>(args);
        }
        public IQAnalyzerAppMain()
            : base()
        {
        }
    }

    class IQAnalyzerMainForm : ApplicationFormBase
    {
        private System.ComponentModel.IContainer components;
		public IQAnalyzerMainForm()
            : base()
          {
                InitializeComponent();
          }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // The application starts only after the base load handling has finished.
            base.Start<IQAnalyzerApplication>("IQAnalyzer");
        }

        protected override void CreateView()
        {
            _theAppView = new IQAnalyzerAppDisplay(InstrumentStyle.IScreen, _theApp);
        }
		
        protected override void Dispose(bool disposing)
        {
            // The container is released only on an explicit dispose, never from finalization, and
            // only if InitializeComponent created it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		private void InitializeComponent()
        {
          this.components = new System.ComponentModel.Container();
          this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
          this.Text = "IQAnalyzerMainForm";
        }
    } 
}
