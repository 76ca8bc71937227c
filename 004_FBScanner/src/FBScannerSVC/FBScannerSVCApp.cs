namespace FBScannerSVC
{
    /// <summary>
    /// The FBScannerService service: creates the server and starts and stops it. Main hands the
    /// service to ServiceBase.Run, which mono-service (or the Windows service manager) drives.
    /// </summary>
    public class FBScannerSVCApp : System.ServiceProcess.ServiceBase
    {
        private FBScanner.YaServer m_oServer;

        public FBScannerSVCApp()
        {
            ServiceName = "FBScannerService";
        }

        static void Main()
        {
            System.ServiceProcess.ServiceBase.Run(new FBScannerSVCApp());
        }

        protected override void OnStart(string[] args)
        {
            m_oServer = Start(System.IO.Path.GetDirectoryName(typeof(FBScannerSVCApp).Assembly.Location));
        }

        protected override void OnStop()
        {
            m_oServer.Stop();
        }

        /// <summary>
        /// The server's files (FBScannerSVC.cfg, subnets, RealtimeConfig, logs) are relative
        /// names, so the folder holding them becomes the working folder.
        /// </summary>
        public static FBScanner.YaServer Start(string s_Path)
        {
            FBScannerPublic.MyHelper.sCurrentPath = s_Path;
            System.IO.Directory.SetCurrentDirectory(s_Path);
            FBScanner.YaServer o_Server = new FBScanner.YaServer();
            o_Server.Start();
            return o_Server;
        }
    }
}
