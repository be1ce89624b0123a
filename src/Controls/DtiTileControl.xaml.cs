using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for DtiTileControl.xaml
    /// </summary>
    public partial class DtiTileControl : UserControl, IComponentConnector
	{
		/// <summary>
		/// This will be used to determine whether the tile is an active tile or standby tile.
		/// </summary>
		TileTypeEnum _tileType;

		#region Constructor

		/// <summary>
		/// Default constructor required for designer.
		/// </summary>
		public DtiTileControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Initial loading of the tile, and information required initialize tile.
		/// </summary>
		/// <param name="id">Unique Id for tile</param>
		/// <param name="installOption">Silent, Interactive, or Download Only</param>
		/// <param name="tileText">Tile Name, one-to-one with Id</param>
		/// <param name="tileColor">Background color of tile</param>
		/// <param name="tileImage">Primary Image for tile (covers most of background)</param>
		/// <param name="msiUrl">Download URL for msi file</param>
		/// <param name="msiUrl64">Download URL for 64-bit msi file</param>
		public DtiTileControl(string id, int installOption, string tileText, Brush tileColor, ImageSource tileImage, string msiUrl, string msiUrl64)
		{
			InitializeComponent();

			this.Id = id;

			this.Installable = (installOption != 0 && !msiUrl.ToLower().EndsWith(".zip") && !msiUrl.ToLower().EndsWith(".vsix"));
			if (!this.Installable || installOption == 0)
				this.DownloadOnly = true;
			else if (installOption == 1)
				this.SilentInstall = true;
			else if (installOption == 2)
				this.InteractiveInstall = true;

			this.DownloadUrl = msiUrl;
			this.DownloadUrl64 = msiUrl64;
			
			this.TileText = tileText;
			this.TileImage = tileImage;

			this.TileType = TileTypeEnum.Default;

			this.ZipContainers = new List<ZipContainer>();

			this.InstallationComplete = false;

			this.ControlRegKey = "";
			this.ExistingControlReg = "";
		}

		#endregion Constructor

		#region Properties

        /// <summary>
        /// Description of the proudct which is displayed on various places
        /// throughout the Installer.
        /// </summary>
        public string Description { get; set; }

		/// <summary>
		/// Registry Key where the control data is present on the Target Machine.
		/// </summary>
		public string ControlRegKey { get; set; }

		public bool InstallationComplete { get; set; }

		/// <summary>
		/// Registry Key where the control data is present on the Target Machine which is already 
		/// present on the machine.
		/// </summary>
		public string ExistingControlReg { get; set; }

		/// <summary>
		/// List of <see cref="ZipContainer"/> which need to be downloaded.
		/// </summary>
		internal List<ZipContainer> ZipContainers { get; set; }

		/// <summary>
		/// Uninstallation String camed from HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall
		/// </summary>
		public string UninstallString { get; set; }

		/// <summary>
		/// Unique identifier of the dti pane.
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Uninstallation type for this pane.
		/// </summary>
		public UninstallTypeEnum UnInstallType { get; set; }

		/// <summary>
		/// Boolean value to say whether this pane can be installed or not.
		/// </summary>
		public bool Installable { get; set; }

		/// <summary>
		/// Download size in KB.
		/// </summary>
		public int DownloadSize { get; set; }

		/// <summary>
		/// 64bit download size in KB.
		/// </summary>
		public int DownloadSize64 { get; set; }

		/// <summary>
		/// Url of the MSI needed to be downloaded (32 bit).
		/// </summary>
		public string DownloadUrl { get; set; }

		/// <summary>
		/// Url of the MSI needed to be downloaded (64 bit).
		/// </summary>
		public string DownloadUrl64 { get; set; }

		/// <summary>
		/// This will be the Title of the software as if now.
		/// Please note that when the software is triggerred for 
		/// installation, we actually change the <see cref="TileText">
		/// Tile Text</see> when this software is going to be installed.
		/// </summary>
		public string ProductTitleString { get; set; }

		public string ProductVersionString { get; set; }

		/// <summary>
		/// True: Silent Install
		/// </summary>
		public bool SilentInstall { get; set; }


		/// <summary>
		/// True: Interactive Install
		/// </summary>
		public bool InteractiveInstall { get; set; }

		/// <summary>
		/// True: Download Only
		/// </summary>
		public bool DownloadOnly { get; set; }

		/// <summary>
		/// Indicates that the tile install is complete.
		/// </summary>
		public bool Completed { get; set; }

		/// <summary>
		/// Indicates that the tile 64-bit install is complete.
		/// </summary>
		public bool Completed64 { get; set; }

		/// <summary>
		/// Help Html File Url
		/// </summary>
		public string DownloadHelpUrl { get; set; }

		/// <summary>
		/// Help file download size.
		/// </summary>
		public long DownloadHelpSize { get; set; }

		/// <summary>
		/// Product Ad Image Name
		/// </summary>
		public string AdImage { get; set; }

		/// <summary>
		/// This property represents the text displayed on the tile control.
		/// </summary>
		[Bindable(BindableSupport.Yes)]
		public string TileText { get { return tbTileText.Text; } set { tbTileText.Text = value; } }

		/// <summary>
		/// This property represents the Image source of the image displayed on the tile control.
		/// </summary>
		[Bindable(BindableSupport.Yes)]
		public ImageSource TileImage { get { return imgTileImage.Source; } set { imgTileImage.Source = value; } }

		/// <summary>
		/// This property will indicate whether the tile is selected or not.
		/// </summary>
		public bool Selected
		{
			get
			{
				return cbSelect.IsChecked.Value;
			}
			set
			{
				cbSelect.IsChecked = value;
			}
		}

		/// <summary>
		/// This property will indicate what type of tile this tile is. Setting this
		/// property causes some changes to the tiles appearance, see <see cref="SetTileType"/>.
		/// </summary>
		public TileTypeEnum TileType
		{
			get
			{
				return _tileType;
			}
			set
			{
				_tileType = value;
				SetTileType();
			}
		}

		/// <summary>
		/// This string contains the message displayed on the tile control when
		/// hover over the Tile Image.
		/// </summary>
		public string MissingPrerequisitesString { get; set; }
		#endregion Properties

		#region Events Handlers

		/// <summary>
		/// This event is raised when the Tile Button is clicked.
		/// </summary>
		public event EventHandler TileButtonClicked;

		private void TileButton_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			if (!cbSelect.IsEnabled)
			{
				DtiMessageBoxWithScrollBar messageBox = new DtiMessageBoxWithScrollBar("", "", MessageBoxButton.OK,true,false);
				messageBox.ShowDialog();
				if (_tileType == TileTypeEnum.ModifyInstalled)
				{
					Selected = !Selected;
				}
				return;
			}

			Selected = !Selected;

			if (TileButtonClicked != null)
				TileButtonClicked(this, new EventArgs());
		}
		
		/// <summary>
		/// This event is raised when the cursor is entered the Tile Button.
		/// </summary>
		public event TileEnteredEventHandler TileEntered;
		/// <summary>
		/// This event represents method that will handle <see cref="TileEntered">TileEntered</see> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void TileEnteredEventHandler(object sender, EventArgs e);

		/// <summary>
		/// This event is raised when the cursor is exited the Tile Button.
		/// </summary>
		public event TileLeftEventHandler TileLeft;
		/// <summary>
		/// This event represents method that will handle <see cref="TileLeft">TileLeft</see> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void TileLeftEventHandler(object sender, EventArgs e);
		
		/// <summary>
		/// Raiased when the tile button is entered.
		/// </summary>
		/// <param name="e"></param>
		private void TileButton_MouseEnter(object sender, MouseEventArgs e)
		{
            Global.ProductDescription = this.Description;
			OnTileEntered(EventArgs.Empty);

			if (TileType == TileTypeEnum.Installed || TileType == TileTypeEnum.OlderVersion)
				imgTileAlert_MouseEnter(null,null);
		}

		private void TileButton_MouseLeave(object sender, MouseEventArgs e)
		{
			Global.ProductDescription = string.Empty;
			OnTileLeft(EventArgs.Empty);

			imgTileAlert_MouseLeave(null, null);
		}

		private void cbSelect_Click(object sender, RoutedEventArgs e)
		{

            if (TileButtonClicked != null)
                TileButtonClicked(this, new EventArgs());

            e.Handled = true;
		}

		#endregion Events Handlers

		#region Methods

		private string _errorMsg = string.Empty;

		/// <summary>
		/// Method sets the attributes of the tile control depending on this <see cref="TileType"/>.
		/// </summary>
		private void SetTileType()
		{
			switch (this.TileType)
			{
				case TileTypeEnum.Default:
					imgTileAlert.Visibility = Visibility.Hidden;
					cbSelect.IsEnabled = true;
					break;
				case TileTypeEnum.Installed:
					_errorMsg = Application.Current.Resources["AlreadyInstallHeader"].ToString();
					cbSelect.IsEnabled = false;
					Selected = false;
					gMainGrid.Opacity = 0.5;
					gMainGrid.IsEnabled = false;
					break;
				case TileTypeEnum.OlderVersion:
					imgTileAlert.Visibility = Visibility.Hidden;
					_errorMsg = Application.Current.Resources["OlderVersionInstalled"].ToString();
					Selected = false;
					gMainGrid.Opacity = 1;
					gMainGrid.IsEnabled = true;
					break;
				case TileTypeEnum.DownloadOnly:
					imgTileAlert.Visibility = Visibility.Visible;
					break;
				case TileTypeEnum.MissingPrerequisites:
					imgTileAlert.Visibility = Visibility.Visible;
					CreateToolTip(this.MissingPrerequisitesString);
					_errorMsg = MissingPrerequisitesString;
					cbSelect.IsEnabled = false;
					Selected = false;
					gMainGrid.IsEnabled = false;
					imgTileImage.Opacity = tbTileText.Opacity = cbSelect.Opacity = 0.5;
					break;
				case TileTypeEnum.OlderMSIVersion:
					imgTileAlert.Visibility = Visibility.Visible;
					break;
				case TileTypeEnum.ModifyInstalled:
					imgTileAlert.Visibility = Visibility.Visible;
					this.cbSelect.Visibility = Visibility.Visible;
					cbSelect.IsEnabled = true;
					Selected = true;
					gMainGrid.Opacity = 1;
					gMainGrid.IsEnabled = true;
					this._errorMsg = Application.Current.Resources["AlreadyInstallHeaderMod"].ToString();
					break;
				case TileTypeEnum.RepairInstalled:
					break;//No Changes
				case TileTypeEnum.UnInstallInstalled:
					break;
				default:
					imgTileAlert.Visibility = Visibility.Hidden;
					cbSelect.IsEnabled = true;
					break;
			}
		}

		/// <summary>
		/// Called from Prerequisites screen, to loop over products and select standby if the prerequsite tile is in this product
		/// </summary>
		/// <param name="check">Whether the tile should get checked or unchecked.</param>
		public void MarkSelect(bool check)
		{
			if(cbSelect.IsEnabled)
				Selected = check;
		}
		#endregion Methods

		#region Methods Raising Events
		/// <summary>
		/// This method will raise the <see cref="TileEntered">
		/// TileEntered</see> Event.
		/// </summary>
		protected virtual void OnTileEntered(EventArgs e)
		{
			if (TileEntered != null)
				TileEntered(this, e);
		}

		/// <summary>
		/// This method will raise the <see cref="TileLeft">
		/// TileLeft</see> Event.
		/// </summary>
		protected virtual void OnTileLeft(EventArgs e)
		{
			if (TileLeft != null)
				TileLeft(this, e);
		}

		/// <summary>
		/// This event is raised when the cursor is entered the Alert.
		/// </summary>
		public event AlertEnteredEventHandler AlertEntered;
		/// <summary>
		/// This event represents method that will handle <see cref="AlertEntered">AlertEntered</see> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void AlertEnteredEventHandler(object sender, EventArgs e);

		/// <summary>
		/// This event is raised when the cursor is exited the Alert.
		/// </summary>
		public event AlertLeftEventHandler AlertLeft;
		/// <summary>
		/// This event represents method that will handle <see cref="AlertLeft">AlertLeft</see> event.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public delegate void AlertLeftEventHandler(object sender, EventArgs e);

		/// <summary>
		/// Trigerred when the tile warning symbol is hovered over
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAlertEntered(EventArgs e)
		{
			if (AlertEntered != null)
				AlertEntered(this, e);
		}
		/// <summary>
		/// Triggered when the tile warning symbol is exited
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnAlertLeft(EventArgs e)
		{
			if (AlertLeft != null)
				AlertLeft(this, e);
		}

		private void imgTileAlert_MouseEnter(object sender, MouseEventArgs e)
		{

			Global.ProductErrorDescription = _errorMsg;
			if (TileType == TileTypeEnum.MissingPrerequisites || TileType == TileTypeEnum.OlderVersion)
				Global.MissingPrerequisites = true;
			OnAlertEntered(EventArgs.Empty);
		}

		private void imgTileAlert_MouseLeave(object sender, MouseEventArgs e)
		{
			Global.ProductErrorDescription = string.Empty;
			Global.MissingPrerequisites = false;
			OnAlertLeft(EventArgs.Empty);
		}
		#endregion

		private void CreateToolTip(string message)
		{
			StackPanel toolTipPanel = new StackPanel();
			toolTipPanel.Orientation = Orientation.Vertical;

			TextBlock headerBlock = new TextBlock();
			headerBlock.Style = Application.Current.Resources["TileToolTipHeader"] as Style;
			headerBlock.Text = Application.Current.Resources["MissingPrerequisitesHeader"] as string;
			toolTipPanel.Children.Add(headerBlock);

			TextBlock bodyBlock = new TextBlock();
			bodyBlock.Style = Application.Current.Resources["TileToolTipBody"] as Style;
			bodyBlock.Text = message;
			toolTipPanel.Children.Add(bodyBlock);

			imgTileAlert.ToolTip = toolTipPanel;
		}
	}
}
