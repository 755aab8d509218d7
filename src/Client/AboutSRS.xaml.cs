/*
 * Shows an about window whose title text, image visibility, text-block choice and caption are all
 * set once in the constructor from the client configuration, with the driver version read from the
 * given audio client. After construction the window only reacts to two events: closing itself, or
 * opening a clicked link.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using SmartAudio.Core;
using SmartAudio.Core.Client;

namespace SmartAudio.AlreTra.Client
{
    /// <summary>
    /// Interaction logic for AboutSRS.xaml
    /// </summary>
    public partial class AboutSRS : Window
    {
        /// <summary>
        /// AboutSRS constructor
        /// </summary>
        /// <param name="audioClient">Audio client used to read the driver version</param>
        public AboutSRS(AudioClient audioClient)
        {
            InitializeComponent();

            // Both branches set DataContext on the same four elements, so each of their XAML
            // bindings gets a value whichever branding applies.
            var configuration = ClientManager.Instance.Configuration;
            // B&O branding overrides the DTS setting: both images are hidden and the text value is
            // 0 whatever AboutSRSUseDTS holds.
            if (configuration.EnableBandOBranding)
            {
                tbInfo.Text = HpLocalizableStrings.NamedStrings.About + " HP Bang & Olufsen Audio";
                stackBandOAudio.DataContext = Visibility.Visible;
                imageBandO.DataContext = Visibility.Hidden;
                imageDTS.DataContext = Visibility.Hidden;
                stackAboutText.DataContext = 0;
            }
            else
            {
                stackBandOAudio.DataContext = Visibility.Hidden;
                tbInfo.Text = HpLocalizableStrings.NamedStrings.Information;

                bool useDts = configuration.AboutSRSUseDTS;
                imageBandO.DataContext = useDts ? Visibility.Hidden : Visibility.Visible;
                imageDTS.DataContext = useDts ? Visibility.Visible : Visibility.Hidden;

                // Worked cases: DTS off gives 0; DTS on with DefaultSkin "SmartAudio.HP.BandO"
                // gives 1; DTS on with any other skin gives 2.
                int aboutText = 0;
                if (useDts)
                {
                    aboutText = configuration.DefaultSkin == "SmartAudio.HP.BandO" ? 1 : 2;
                }
                stackAboutText.DataContext = aboutText;
            }

            _driverVersion.Text = audioClient.AudioFactory.DeviceIOConfig.DriverVersion;
            _copyright.DataContext = (int)AudioEnhancement.EnhancementVersion;
            _driverCaption.DataContext = configuration.UseAlternateSkinImages;
        }

        /// <summary>
        /// Closes the about window
        /// </summary>
        /// <param name="sender">Button</param>
        /// <param name="e">RoutedEventArgs</param>
        private void CloseWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Opens the link in the default browser
        /// </summary>
        /// <param name="sender">Hyperlink</param>
        /// <param name="e">RequestNavigateEventArgs</param>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Hands the absolute URI of the clicked link to Process.Start instead of navigating
            // inside this window.
            Process.Start(e.Uri.AbsoluteUri);
        }
    }
}
