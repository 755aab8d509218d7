using System;
using System.Collections.Generic;
using System.Windows;
using CxHDAudioAPILib;
using SmartAudio.AlreTra.Client.AdvancedSettings;
using SmartAudio.AlreTra.Client.ListeningExperience;
using SmartAudio.AlreTra.Client.MixerPage;
using SmartAudio.AlreTra.Client.RecordingExperience;
using SmartAudio.Callario;
using SmartAudio.Core;
using SmartAudio.DTS;
using SmartAudio.SoundResearch;

namespace SmartAudio.AlreTra
{
    /// <summary>
    /// The start: the shortest host of the program. It makes the driver and the client manager,
    /// lets the ApplicationController build the clients, and shows each client's page in a tab of
    /// the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>The page handlers, by the names the clients give for them.</summary>
        private static readonly Dictionary<string, Func<Handler>> PageHandlers = new Dictionary<string, Func<Handler>>
        {
            { AvailableHandlers.MixerPage, () => new MixerPageHandler() },
            { AvailableHandlers.ListeningExperiencePage, () => new ListeningExperienceClientHandler() },
            { AvailableHandlers.RecordingExperiencePage, () => new RecordingExperienceClientHandler() },
            { AvailableHandlers.AdvancedSettingsPage, () => new AdvancedSettingsClientHandler() },
        };

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ShutdownMode = ShutdownMode.OnMainWindowClose;

            var driver = new CxHDAudioFactory();
            var clientManager = new ClientManager(driver, e.Args);

            // The handler named "Main Window Handler" is made first, so that it is the
            // application's main window before Initialize makes the hidden pop-up windows.
            var mainWindow = new MainWindow();
            MainWindow = mainWindow;

            var controller = new ApplicationController();
            controller.Initialize(driver, clientManager);
            mainWindow.Connect(controller.FeatureEnumerator);

            foreach (var client in controller.FeatureEnumerator.Children)
            {
                // With no enhancement engine on the machine there is no Listening Experience tab;
                // the main window places the other tabs by that (MainWindow.UpdateLanguage).
                if (client is ListeningExperienceClient && !CallarioClient.IsCallarioInstalled()
                    && DTSClient.IsDtsinstalled(GlobalDefinitions.IsI2SCodecEnabled) == 0 && !SoundResearchClient.IsSoundResearchInstalled())
                    continue;
                Handler handler = PageHandlers[client.Handler]();
                handler.Connect(client);
                mainWindow.MainContainerControl.Items.Add(mainWindow.CreateChildItem(handler));
            }

            mainWindow.Title = controller.ApplicationName;
            mainWindow.Width = controller.DefaultWindowWidth;
            mainWindow.Height = controller.DefaultWindowHeight;
            mainWindow.WindowStyle = WindowStyle.None;
            mainWindow.ResizeMode = ResizeMode.NoResize;
            mainWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            mainWindow.OnCloseWindow += (sender, args) => mainWindow.Close();
            mainWindow.OnMinimizeWindow += (sender, args) => mainWindow.WindowState = WindowState.Minimized;
            mainWindow.Show();
        }
    }
}
