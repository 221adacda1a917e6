/*
 * Registers DevExpress support against this assembly's location, then starts the application in a
 * separate method.
 */
using System;
using System.Runtime.CompilerServices;
using Utility;

namespace SpecMap
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            DevExpressBootstrapper.Register(typeof(Program).Assembly.Location);

            StartApp(args);
        }

        /// <summary>
        /// Not inlined, so StartApp is compiled separately from Main, and the App types it uses are
        /// resolved only after registration has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StartApp(string[] args)
        {
            App application = new App();

            application.InitializeComponent();
            application.Run();
        }
    }
}
