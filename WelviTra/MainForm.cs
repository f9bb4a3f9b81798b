/*
 * Shows a small title-bar-only window that owns an SVC listener for the life of the form. The
 * constructor requires a logger, logs a banner line and the executing assembly's file name,
 * version and last write time, then creates the listener before building the form. Closing the
 * form stops the listener first, and a closing banner ends the log session.
 */
using SVCHostAdapter;
using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace WelviTra {
    public class MainForm : Form {
        private ILog Logger { get; set; }
        private SVCTCPServer svcService = null;
        private IContainer components = null;

        public MainForm(log4net.ILog log)
            : base() {
            if (null == log) {
                throw new ArgumentNullException("log");
            }
            this.Logger = log;

            // Sixty asterisks mark the start of a session in the log, matched by the same line in
            // FormClosed.
            this.Logger.Debug(new string('*', 60));

            // The reflection and file lookups run only when info logging is enabled.
            if (this.Logger.IsInfoEnabled) {
                Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                FileInfo file = new FileInfo(assembly.Location);
                Version version = assembly.GetName().Version;

                this.Logger.InfoFormat("{0}:v{1} - {2:MM/dd/yyyy hh:mm tt}", file.Name, version, file.LastWriteTime);
            }

            this.svcService = new SVCTCPServer(this.Logger);

            InitializeComponent();

            return;
        }

        private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
            this.Logger.Debug("Form closing, stopping SVC listener...");
            // Stop runs in FormClosing, so the listener is shut down before the form is closed.
            this.svcService.Stop();
            this.Logger.Debug("SVC listener stopped.");
        }

        private void MainForm_FormClosed(object sender, FormClosedEventArgs e) {
            this.Logger.Debug(new string('*', 60));
        }

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(288, 0);
            this.MaximizeBox = false;
            this.MaximumSize = new Size(304, 38);
            this.Name = "MainForm";
            this.Text = "Brabezo Service";
            this.FormClosing += new FormClosingEventHandler(this.MainForm_FormClosing);
            this.FormClosed += new FormClosedEventHandler(this.MainForm_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
