using System;

namespace QuickInstaller
{
    /// <summary>
    /// Start: the last settings from the registry are edited in KonfiguracjaDlg. After OK they are
    /// stored again and the setup program is written.
    /// </summary>
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            var cfg = InstallationCfg.UtworzZRejestru();
            if (new KonfiguracjaDlg(cfg).ShowDialog() == true)
            {
                cfg.ZapiszDoRejestru();
                KreatorInstalatora.UtworzInstalator(cfg);
            }
        }
    }
}
