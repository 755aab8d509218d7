/*
 * Hosts the main tab control and keeps its tab headers within a fixed total width by shrinking the
 * font until they fit. It also relabels tabs when the language changes and switches tabs on
 * request. Connect runs the base connection and then sets the branding image and hooks the
 * minimize and close buttons. It also registers mediator handlers for the language and tab-change
 * messages. CreateChildItem wraps each handler in a styled tab item, and MoveWindow lets the
 * system drag the window from its title area.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using SmartAudio.Core;
using SmartAudio.Core.Controls;
using SmartAudio.Core.Internal;
using SmartAudio.DTS;
using SmartAudio.Core.Interfaces;
using SmartAudio.AlreTra.Core.Resources.Themes.Templates.Controls;
using SmartAudio.AlreTra.Client;
using SmartAudio.AlreTra.Client.ListeningExperience;
using Mediator = SmartAudio.Core.Mediator;

namespace SmartAudio.AlreTra
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MainWindowBase,IMainWindow
    {
        /// <summary>
        /// Font size tried first when the tab headers are sized.
        /// </summary>
        private const Int32 _defaultFontSize = 19;
        /// <summary>
        /// Added to each header's measured text width.
        /// </summary>
        private const Int32 _tabPaddingSize = 35;
        /// <summary>
        /// Upper bound on the summed width of all tabs.
        /// </summary>
        private const Int32 _maxTabSizeTotal = 761;
        public MainWindow()
            : base( AvailableHandlers.MainHandler, new Rect( 0, 0, 776, 560 ) )
        {
            InitializeComponent();
            // The base window uses this as the container its children are added to.
            MainContainerControl = _mainTab;
            SmartAudioLog.Log( "SmartAudio.HP:MainWindow()", Severity.Informational, "FontFamily="+GlobalDefinitions.FontFamily);
        }

        private void mainTab_OnSelectionChanged( object sender, SelectionChangedEventArgs e )
        {
            try
            {
				// With two or fewer tabs, the method logs and returns before setting e.Handled.
				if (_mainTab.Items.Count<=2)
				{
					SmartAudioLog.Log( "SmartAudio.HP:mainTab_OnSelectionChanged()", Severity.Informational, "All main tabs are not available" );
					return;
				}
               Double totalrequiredWidth = 0;
               
               // One above the default because the loop decrements before measuring, so the first
               // pass uses 19.
               Double currFontSize = _defaultFontSize + 1;

               // Each pass measures every header at the current size, fixes each tab's width to
               // text plus 35, and sums them. For example, four headers of 160 each at size 19
               // give 4 × 195 = 780, above 761, so the next pass tries size 18.
               do
               {
                 currFontSize--;
                 totalrequiredWidth = 0;
                 for ( Int32 index = 0; index < _mainTab.Items.Count; index++ )
                 {
                   String tabText = ( ( ( SmartAudioHPTabItem ) _mainTab.Items [ index ] ) ).Header.ToString();
                   FormattedText txt = new FormattedText ( tabText, Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface( GlobalDefinitions.FontFamily ), currFontSize, Brushes.White );
                   Double requiredWidth = txt.Width + _tabPaddingSize;
                   totalrequiredWidth = totalrequiredWidth + requiredWidth;
                   ( ( TabItem ) _mainTab.Items [ index ] ).MinWidth = requiredWidth;
                   ( ( TabItem ) _mainTab.Items [ index ] ).MaxWidth = requiredWidth;
                   ( ( TabItem ) _mainTab.Items [ index ] ).Width = requiredWidth;
                 }
               }
               while ( totalrequiredWidth > _maxTabSizeTotal );
                
               // The font size is applied only after a size that fits is found, so every tab
               // shares it.
               for ( Int32 index = 0; index < _mainTab.Items.Count; index++ )
                 ( ( SmartAudioTabItem ) _mainTab.Items [ index ] ).FontSize = currFontSize;
            }
            catch(Exception ex)
            {
                SmartAudioLog.Log("SmartAudio.HP:MyComboBox_OnSelectionChanged()", Severity.Low, ex);
            }
            // Marked handled even when sizing threw, so the selection event goes no further.
            e.Handled = true;
        }

        private void UpdateLanguage()
        {
            try
            {
                //
                // update tab.
                //
                ( ( SmartAudioHPTabItem ) _mainTab.Items [ (Int32)MainWindowTabNames.MainTab_VolumeControlTabName ] ).Header = HpLocalizableStrings.NamedStrings.Volume;
                // Without an enhancement plugin there is no listening experience tab, so recording
                // experience uses its alternate index and the listening header is not set.
                int RecordingExperienceIndex = (int)MainWindowTabNames.MainTab_RecordingExperienceTabName;
                
                if (EnhancementPlugin.PluginType == EnhancementPlugin.EnhancementType.None)
                {
                    RecordingExperienceIndex = (int)MainWindowTabNames.MainTab_NoListeningExperienceRecordingExperienceTabName;
                }
                else
                {
                    ( ( SmartAudioHPTabItem ) _mainTab.Items [ (Int32)MainWindowTabNames.MainTab_ListenningExperienceTabName ] ).Header = HpLocalizableStrings.NamedStrings.ListeningExperience;
                }
                ( ( SmartAudioHPTabItem ) _mainTab.Items [ RecordingExperienceIndex ] ).Header = HpLocalizableStrings.NamedStrings.RecordingExperience;
                ( ( SmartAudioHPTabItem ) _mainTab.Items [ RecordingExperienceIndex + 1 ] ).Header = HpLocalizableStrings.NamedStrings.AdvancedSettings;

                
            }
            catch ( Exception ex )
            {
                SmartAudioLog.Log( "SmartAudio.HP:UpdateLanguage()", Severity.Low, ex );
            }
        }

        private void ChangeSelectedTab(Int32 tabIndex)
        {
            // An index of -1 hides the branding background and falls back to the volume tab.
            if(tabIndex != -1)
            {
                _brandingBackground.Visibility = Visibility.Visible;
                _mainTab.SelectedIndex = tabIndex;
            }
            else
            {
                _brandingBackground.Visibility = Visibility.Hidden;
                _mainTab.SelectedIndex = (Int32)MainWindowTabNames.MainTab_VolumeControlTabName;
            }
        }

        #region ApplicationTitleBar
        public void MoveWindow( object sender, MouseButtonEventArgs e )
        {
            // Releasing capture and sending a caption mouse-down to the main window makes the
            // system start a window drag, as if the title bar had been clicked.
            GlobalDefinitions.ReleaseCapture();
            WindowInteropHelper helper = new WindowInteropHelper( Application.Current.MainWindow );
            GlobalDefinitions.SendMessage( helper.Handle, GlobalDefinitions.WM_NCLBUTTONDOWN, GlobalDefinitions.HT_CAPTION, 0 );
        }
        #endregion

        #region IAddChild

        public override bool Connect(object objectToConnect)
        {
            Boolean returnValue = base.Connect ( objectToConnect );

            // The branding element binds to the integer index that GetBrandingImage chooses.
            _branding.DataContext = GetBrandingImage();

            _minimize.Click += new RoutedEventHandler(_minimize_Click);
            _close.Click += new RoutedEventHandler(_close_Click);

            ClientManager.Instance.Mediator.Register(Mediator.Messages.MainWindowChangeLanguage, param => UpdateLanguage());
            // The message parameter is cast to Int32, so it must be a boxed int or the handler
            // throws.
            ClientManager.Instance.Mediator.Register(Mediator.Messages.ChangeSelectedTab, param => ChangeSelectedTab((Int32)param));

            return returnValue;
        }

        private void _close_Click(object sender, RoutedEventArgs e)
        {
            Fire_OnCloseWindow(this);
        }

        private void _minimize_Click(object sender, RoutedEventArgs e)
        {
            Fire_OnMinimizeWindow(this);
        }

        /// <summary>
        /// A click on the branding image opens the About window over this one, with the client this
        /// window is connected to. The click goes no further, so MoveWindow does not take it.
        /// </summary>
        private void _branding_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            // ConnectedObject has to be an AudioClient for this cast to succeed.
            new AboutSRS((AudioClient)ConnectedObject) { Owner = this }.ShowDialog();
        }

        public override SmartAudioTabItem CreateChildItem (Handler handler)
        {
            // If a step throws, the error is logged and the item is returned as far as it was set
            // up, or null if the constructor itself failed.
            SmartAudioHPTabItem childItem = null;
            try
            {
                childItem = new SmartAudioHPTabItem();
                childItem.BorderThickness = new Thickness(0);
                childItem.FocusVisualStyle = null;
                childItem.AudioClient = handler.AudioClient;
                childItem.Header = handler.DisplayName;
                childItem.Content = handler;
                // The tag holds the default display type as the string form of its integer value.
                childItem.Tag = (( Int32 ) MainWindowTabDisplayType.MainTabDisplayType_Default).ToString();
                // FindResource throws when "SmartTabItem" cannot be found, which lands in the
                // catch below.
                childItem.Style = FindResource ( "SmartTabItem" ) as Style;
            }
            catch ( Exception ex )
            {
                SmartAudioLog.Log( "SmartAudio.HP:CreateChildItem()", Severity.Low, ex );
            }
            return childItem;
        }
        #endregion

        #region IThemeProvider
        public override bool OnApplyStyles()
        {
            return base.OnApplyStyles();
        }
        #endregion

        /// <summary>
        /// Selects the branding image index. The "SmartAudio.HP.DalmeRix" skin takes its branded,
        /// HP-branded or default image according to the configuration flags. Every other skin uses
        /// the value from DTSClient.IsDtsinstalled.
        /// </summary>
        private Int32 GetBrandingImage()
        {
            if (ClientManager.Instance.Configuration.DefaultSkin == "SmartAudio.HP.DalmeRix")
            {
                if (ClientManager.Instance.Configuration.EnableDalmeRixBranding)
                {
                    return (Int32)SkinType.DalmeRixBranded;
                }

                if (!ClientManager.Instance.Configuration.UseAlternateSkinImages)
                {
                    return (Int32)SkinType.DalmeRixHpBranded;
                }

                return (Int32)SkinType.DalmeRixDefault;
            }
            // The I2S codec flag is passed through, and the returned integer is used directly as
            // the image index.
            return DTSClient.IsDtsinstalled( GlobalDefinitions.IsI2SCodecEnabled );
        }
    }
}
