// Stand-in for the instrument's host program: starts a mode in a window, reads SCPI lines from
// standard input (the remote interface), and has a Mode Setup button, step keys and a knob.
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Agilent.SA.Application;
using Agilent.SA.Application.Controls;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.Sa.SystemBase
{
    public class ApplicationMainBase
    {
        public static void DoMain<TMain, TForm>(string[] args)
            where TMain : ApplicationMainBase, new()
            where TForm : ApplicationFormBase, new()
        {
            new TMain();
            using (var form = new TForm())
            {
                form.Shown += (sender, e) => new Thread(() => ReadRemote(form)) { IsBackground = true }.Start();
                System.Windows.Forms.Application.Run(form);
            }
        }

        // Each line runs on the form's thread; a query's reply is printed. End of input closes the form.
        static void ReadRemote(ApplicationFormBase form)
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                form.Invoke(new Action(() =>
                {
                    string reply = form.Execute(line);
                    if (reply != null)
                        Console.WriteLine(reply);
                }));
            }
            form.BeginInvoke(new Action(form.Close));
        }
    }

    public class ApplicationFormBase : Form
    {
        protected ApplicationBase _theApp;
        protected ApplicationView _theAppView;
        readonly Button m_modeSetup = new Button { Text = "Mode Setup", Dock = DockStyle.Top };
        readonly Label m_panel = new Label { Dock = DockStyle.Bottom, Height = 40 };

        public ApplicationFormBase()
        {
            ClientSize = new Size(640, 400);
            m_modeSetup.Click += (sender, e) => _theAppView.ModeSetup();
            // The wheel reaches the form from whichever control has the focus.
            MouseWheel += (sender, e) => StepCenterFrequency(false, e.Delta / 120);
            Controls.Add(m_panel);
            Controls.Add(m_modeSetup);
        }

        protected void Start<TApp>(string name) where TApp : ApplicationBase, new()
        {
            _theApp = new TApp();
            _theApp.Initialize(null, null);
            _theApp.AddScpi(_theApp.ScpiTree);
            CreateView();
            _theAppView.Dock = DockStyle.Fill;
            Controls.Add(_theAppView);
            _theAppView.BringToFront();
            PanelBase.Show = ShowPanel;
            _theApp.PrepareResources();
            InstrumentServiceProvider.Notifier.Notify(NotificationCategory.Mode);
            _theApp.DoStart();
        }

        protected virtual void CreateView() { }

        /// <summary>Runs one SCPI line, then every dependency info's Adjust; gives back a query's reply.</summary>
        public string Execute(string line)
        {
            string reply = _theApp.ScpiTree.Execute(line);
            _theApp.DependencyResolver.AdjustAll();
            return reply;
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData != Keys.Up && keyData != Keys.Down)
                return base.ProcessCmdKey(ref msg, keyData);
            StepCenterFrequency(true, keyData == Keys.Up ? 1 : -1);
            return true;
        }

        // Step keys through the center frequency's step provider, the knob through its RPG provider.
        void StepCenterFrequency(bool stepKey, int count)
        {
            var centerFreq = (DoubleParameter)_theApp.CurrentMeasurement.DataDictionary["Center Frequency"];
            var provider = stepKey ? centerFreq.StepProvider : centerFreq.RpgProvider;
            _theApp.ScpiTree.Set(centerFreq, provider.GetNextValue(centerFreq.Value, count), true);
            _theApp.DependencyResolver.AdjustAll();
        }

        void ShowPanel(ModeSetupPanelBaseInfo info)
        {
            var ifPath = _theApp.DataDictionary.SafeGet<IEnumParameter>("IFPathMode");
            m_panel.Text = "Mode Setup, help context " + info.HelpContext + ": IF path " + string.Join(", ", ifPath.Members.Values.Select(m => m.DisplayName));
            Console.WriteLine(m_panel.Text);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            _theApp.DoStop();
            _theApp.ReleaseResources();
            _theApp.Dispose();
            base.OnFormClosed(e);
        }
    }
}
