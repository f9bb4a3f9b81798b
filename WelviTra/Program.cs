/*
 * Sets up log4net's basic console logging, then runs MainForm on an STA thread with a logger.
 */
using log4net;
using System;
using System.Windows.Forms;

namespace WelviTra {
    static class Program {
        [STAThread]
        static void Main() {
            log4net.Config.BasicConfigurator.Configure();
            Application.Run(new MainForm(LogManager.GetLogger(typeof(Program))));
        }
    }
}
