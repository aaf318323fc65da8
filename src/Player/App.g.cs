#pragma warning disable 1591

namespace Player {
    
    
    /// <summary>
    /// App
    /// </summary>
    public sealed partial class App : System.Windows.Application {
        
        private bool _contentLoaded;

        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            StartupUri = new System.Uri(StringDecoder.DecodeString(-1409453815), System.UriKind.Relative);
            
            System.Uri resourceLocater = new System.Uri(StringDecoder.DecodeString(-1409453789), System.UriKind.Relative);
            
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// The entry point for the application.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.STAThreadAttribute()]
        public static void Main() {
            Player.App app = new Player.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
