/*
 * Runs the installer's product-selection step. On load it fills a tile grid from the shared
 * product list, wires each tile's events to two message boxes, and keeps a running count and size
 * of the selected products. Install and Modify modes split throughout. Install mode adds up the
 * sizes of the selected tiles and sends them to the EULA page, or to an update-selection page when
 * an older version is picked. Modify mode compares each tile's installed state with its selection
 * to build install and uninstall lists, then goes to the progress page. Shared Global state
 * carries the mode, tiles and product containers between pages.
 */
namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Diagnostics;
    using System.Reflection;
    using System.IO;
    using Containers;
    using Controls;
    using Operations;
    using Variables;
    using System.Windows.Media.Animation;

    //
    // Represents a window frame in which ProductSelectionPage UI has been built
    // Provides access to the default implementation of the class
    //
    public partial class ProductSelectionPage:Page
    {
        //
        // Constructor for ProductSelectionPage
        //
        public ProductSelectionPage()
        {
            // InitializeComponent must run before any named element is touched, and the Loaded
            // handler is attached after it so it sees the built tree.
            this.InitializeComponent();
            // Starts the same size animation that the Loaded handler requests again.
            GraphicOps.AnimateSize(770, 900, AnimationMode.Medium);
            this.Loaded += this.ProductSelectionPage_Loaded;
        }

        //
        // Total size of the selected products
        //
        private long totalInstallSize = 0;

        //
        // On page loaded, add tiles as per mode and check which ones to mark as checked
        //
        private void ProductSelectionPage_Loaded(object sender, RoutedEventArgs e)
        {
            //set heading
            if (Global.InstlMode == InstallMode.Install)
                InstallDesc.Text = Common.GetResourceString("SelectionPageHeading");
            else
                InstallDesc.Text = Common.GetResourceString("SelectionPageHeadingMod");

            // Set version label
            vrsntxtblk.Text = XmlOps.GetVersion();
            // Fixes the tile container at 5 rows by 2 columns before any tiles are assigned to it.
            GraphicOps.AnimateSize(770, 900, AnimationMode.Medium);
            ProductTileContainer.Rows = 5;
            ProductTileContainer.Columns = 2;
            setAlertGridVisibility();
            // The shared tile list is built only when it is empty, so coming back to this page
            // reuses the existing tiles together with their Selected flags.
            if (Global.TileProductList.Count() == 0)
            {
                Common.PopulateTiles();
            }
            // Must follow the population step because AddTilesToContainer reads
            // Global.TileProductList and, in modify mode, rebuilds and re-flags it.
            AddTilesToContainer();

            // Install mode opens with the select-all box checked, while modify mode leaves it
            // alone so the installed-state selections made in AddTilesToContainer stand.
            if (Global.InstlMode == InstallMode.Install)
                allchkbx.IsChecked = true;
            try
            {
                // When the container has no tiles, the process ends with exit code 0 instead of
                // showing an empty page.
                if (ProductTileContainer.Tiles != null && ProductTileContainer.Tiles.Count() > 0)
                {
                    foreach (DtiTileControl item in ProductTileContainer.Tiles)
                    {
                        // A click recomputes the totals, and each enter/leave pair fills and
                        // clears one of the two message boxes.
                        item.TileButtonClicked += new EventHandler(item_TileButtonClicked);
                        item.TileEntered += new DtiTileControl.TileEnteredEventHandler(this.Item_TileEntered);
                        item.TileLeft += new DtiTileControl.TileLeftEventHandler(this.Item_TileLeft);
                        item.AlertLeft += new DtiTileControl.AlertLeftEventHandler(this.Item_AlertLeft);
                        item.AlertEntered += new DtiTileControl.AlertEnteredEventHandler(this.Item_AlertEntered);

                    }
                }
                else
                {
                    Environment.Exit(0);
                }
                // Shows the selected count at once from the Selected flags; DisplayTotal below
                // recomputes it together with the size in install mode.
                this.tbTotalSelected.Text = Global.TileProductList.Where(gcp => gcp.Selected == true).Count().ToString();
            }
            catch (Exception ex)
            {
            }
            // Called after the try block whatever its outcome.
            DisplayTotal();
        }
        //
        // Event handler for alert entered, display product ErrorDescription
        //
        private void Item_AlertEntered(object sender, EventArgs e)
        {
            // The text comes from shared Global state, not from the sender tile.
            this.submessageBox.Text = Global.ProductErrorDescription;
            // Only missing prerequisites switch the text to the alert color; otherwise the current
            // foreground is kept.
            if (Global.MissingPrerequisites == true)
            {
                Color clr = (Color)ColorConverter.ConvertFromString("#ff0033");
                this.submessageBox.Foreground = new SolidColorBrush(clr);
            }
        }
        //
        // Event handler for alert left, clear ErrorDescription
        //
        private void Item_AlertLeft(object sender, EventArgs e)
        {
            this.submessageBox.Text = String.Empty;
            // Restores the default foreground so a later alert without missing prerequisites does
            // not inherit the alert color.
            Color clr = (Color)ColorConverter.ConvertFromString("#6f309b");
            this.submessageBox.Foreground = new SolidColorBrush(clr);
        }
        //
        // Event handler for tile left, clear ProductDescription
        //
        private void Item_TileLeft(object sender, EventArgs e)
        {
            this.mainmessageBox.Text = String.Empty;
        }
        //
        // Event handler for tile entered, display product description
        //
        private void Item_TileEntered(object sender, EventArgs e)
        {
            // Like the alert handler, this reads the shared Global.ProductDescription rather than
            // anything on the sender.
            this.mainmessageBox.Text = Global.ProductDescription;
        }

        //
        // Event handler for tile select, uncheck all and update total
        //
        private void item_TileButtonClicked(object sender, EventArgs e)
        {
            // A manual click on a single tile means the selection may no longer be "all", so the
            // select-all box is cleared before the totals are redone.
            allchkbx.IsChecked = false;
            DisplayTotal();

        }

        //
        // Manage the total size and number initially reserved and on [de]select
        //
        private void DisplayTotal()
        {
            // Every mode other than Modify shows a real count and size; Modify only records
            // whether anything would change.
            if (Global.InstlMode != InstallMode.Modify)
            {
                // Reset so each call sums from scratch instead of adding to the previous total.
                totalInstallSize = 0;
                var products = Global.TileProductList.Where(gcp => gcp.Selected == true);
                if (products != null && products.Any())
                {

                    foreach (var product in products)
                    {
                        // Reads the product node's Size attribute as Int64; for example, two
                        // selected products sized 1000 and 2500 give 3500, which GetinMBS formats.
                        // A missing attribute throws a NullReferenceException on Value, and a
                        // non-numeric value throws in Parse.
                        totalInstallSize += Int64.Parse(XmlOps.GetProductNode(product.ProductTitleString).Attribute("Size").Value);
                    }
                    this.tbTotalSelectedSize.Text = MiscOps.GetinMBS(totalInstallSize);
                    this.tbTotalSelected.Text = products.Count().ToString();
                }
                else
                {
                    // With nothing selected, "0.00 MB" and a count of 0 are written directly
                    // without calling GetinMBS.
                    this.tbTotalSelectedSize.Text = 0.ToString("0.00") + " MB";
                    this.tbTotalSelected.Text = 0.ToString();
                }
            }
            else
            {
                // In modify mode the size text is only a change flag: "1" when an installed tile
                // has been deselected (an uninstall) or a not-installed tile has been selected (an
                // install). These text blocks are hidden in modify mode.
                if (ProductTileContainer.Tiles.Any(p => p.TileType == TileTypeEnum.ModifyInstalled && p.Selected == false))
                {
                    this.tbTotalSelectedSize.Text = "1";
                    return;
                }
                if (ProductTileContainer.Tiles.Any(p => p.TileType != TileTypeEnum.ModifyInstalled && p.Selected == true))
                {
                    this.tbTotalSelectedSize.Text = "1";
                    return;
                }
                // Reached only when every tile's selection matches its installed state, so nothing
                // would change.
                this.tbTotalSelectedSize.Text = "0";
            }
        }

        //
        // Calculate the total size of products selected
        //
        private void GetTotalInstallSize()
        {
            // Computes a net size: installs add and uninstalls subtract. For example, installing
            // 800 and uninstalling 1200 gives -400, which is clamped to 0 so the free-space check
            // asks for nothing.
            totalInstallSize = 0;

            foreach (ProductContainer gcp in Global.ModifyInstallProducts)
            {
                totalInstallSize += Int64.Parse(XmlOps.GetProductNode(gcp.PrdName).Attribute("Size").Value);
            }
            foreach (ProductContainer gcp in Global.ModifyUninstallProducts)
            {
                totalInstallSize -= Int64.Parse(XmlOps.GetProductNode(gcp.PrdName).Attribute("Size").Value);
            }
            if (totalInstallSize < 0)
                totalInstallSize = 0;
        }

        //
        // Add tiles to container as per mode
        //
        private void AddTilesToContainer()
        {
            switch (Global.InstlMode)
            {
                case InstallMode.Install:
                    // Install mode shows the shared list as it is, keeping whatever Selected flags
                    // the tiles already carry.
                    ProductTileContainer.Tiles = Global.TileProductList;
                    allborder.Visibility = Visibility.Visible;
                    break;
                case InstallMode.Modify:
                    // Modify mode always rebuilds the tiles, even when the Loaded handler has just
                    // populated them.
                    Common.PopulateTiles();
                    // Count and size are hidden because modify mode keeps only a change flag in
                    // the size text.
                    tbtotallabel.Visibility = Visibility.Hidden;
                    tbTotalSelected.Visibility = Visibility.Hidden;
                    tbTotalSelectedSize.Visibility = Visibility.Hidden;
                    // Installed, ModifyInstalled and RepairInstalled tiles all count as currently
                    // installed.
                    var currentlyInstalled = Global.TileProductList.Where(pr => pr.TileType == TileTypeEnum.Installed || pr.TileType == TileTypeEnum.ModifyInstalled || pr.TileType == TileTypeEnum.RepairInstalled);
                    List<DtiTileControl> installedTiles = new List<DtiTileControl>();
                    if (currentlyInstalled != null && currentlyInstalled.Count() > 0)
                    {
                        installedTiles = currentlyInstalled.ToList();
                    }
                    foreach (DtiTileControl tile in Global.TileProductList)
                    {
                        // Matches by ProductTitleString. A match turns the tile into
                        // ModifyInstalled and preselects it, and every other tile is deselected.
                        // From then on, a deselected ModifyInstalled tile means uninstall and a
                        // selected tile of any other type means install.
                        if (installedTiles.Where(t => t.ProductTitleString == tile.ProductTitleString) != null && installedTiles.Where(t => t.ProductTitleString == tile.ProductTitleString).Count() != 0)
                        {
                            tile.TileType = TileTypeEnum.ModifyInstalled;
                            tile.Selected = true;
                        }
                        else
                        {
                            tile.Selected = false;
                        }
                    }
                    ProductTileContainer.Tiles = Global.TileProductList;
                    allborder.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }

        private void setAlertGridVisibility()
        {
        }
        //
        // Goto navigate to HomePage
        //
        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            // Install mode clears the tile collection before returning to HomePage, while modify
            // mode goes back to ModifyOptionPage without clearing it.
            if (Global.InstlMode == InstallMode.Install)
            {
                ProductTileContainer.Tiles.Clear();
                HomePage page = new HomePage();
                this.NavigationService.Navigate(page);
                
            }
            else
            {
                ModifyOptionPage page = new ModifyOptionPage();
               
                this.NavigationService.Navigate(page);
            }
        }

        //
        // Navigate to Exit page
        //
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage page = new ExitPage();
            // When the exit page raises Exited, this page's tiles are detached from its grid
            // through RemoveVisual.
            page.Exited += Exitpage_Exited;
            this.NavigationService.Navigate(page);
        }

        //
        // event handler for child event "Exited", remove visual
        //
        private void Exitpage_Exited(object sender, EventArgs e)
        {
            RemoveVisual();
        }

        //
        // If "select [un]select all" [un]check all products 
        // else uncheck alll
        // update "Selected" tile property
        // display proper total selected
        //
        private void allchkbx_Checked(object sender, RoutedEventArgs e)
        {
            // The nullable IsChecked is cast straight to bool, so an indeterminate (null) state
            // would throw an InvalidOperationException here.
            if ((bool)(sender as CheckBox).IsChecked)
            {
                foreach (DtiTileControl item in ProductTileContainer.Tiles)
                {
                    item.MarkSelect(true);
                }
                // While everything is selected, prdbrdr is disabled so single tiles cannot be
                // toggled until select-all is cleared.
                this.prdbrdr.IsEnabled = false;
            }
            else
            {
                this.prdbrdr.IsEnabled = true;
                foreach (DtiTileControl item in ProductTileContainer.Tiles)
                {
                    item.MarkSelect(false);
                }
            }
            // Recomputes the totals after every tile's flag has been changed.
            DisplayTotal();
        }

        //
        // Goto navigate to Eula Page
        //
        private void navigatetoEula()
        {
            // Detaches the tiles from this page's grid before leaving for the EULA page.
            RemoveVisual();
            EulaPage page = new EulaPage();
            this.NavigationService.Navigate(page);
        }

        //
        // Transfer uninstall products to the product containers list
        // Goto navigate to ProgressPage
        //
        private void navigateProgress()
        {
            // Replaces the container list with a fresh one holding only the uninstall entries; the
            // install entries stay in Global.ModifyInstallProducts.
            Global.ProductContainers = new List<ProductContainer>();
            Global.ProductContainers.AddRange(Global.ModifyUninstallProducts);
            ProgressPage page = new ProgressPage();
            this.NavigationService.Navigate(page);
        }

        //
        // "All" text label click handler
        // check / uncheck "selectall" checkbox
        //
        private void btnAll_Click(object sender, RoutedEventArgs e)
        {
            // Setting IsChecked in code raises the same Checked or Unchecked event that a click on
            // the box would.
            this.allchkbx.IsChecked = !this.allchkbx.IsChecked;
        }

        //
        // Perform the operation "Modification"
        //
        private void PerformModification()
        {
            //create groups
            if (Global.ModifyInstallProducts == null)
                Global.ModifyInstallProducts = new List<ProductContainer>();
            // Both lists are created if absent and cleared on every attempt, so a retry after a
            // failed check starts from the current tiles without duplicates.
            if (Global.ModifyUninstallProducts == null)
                Global.ModifyUninstallProducts = new List<ProductContainer>();
            Global.ModifyInstallProducts.Clear();
            Global.ModifyUninstallProducts.Clear();
            // The checks run in a fixed order: the IsvsClosed check, free RAM, a non-empty change
            // set, disk space, resource extraction, then the open-window prompt. Each failure
            // shows an error and stays on the page.
            if (Common.IsvsClosed())
            {
                if (MiscOps.CheckIfRamAvailable())
                {
                    if (ProductTileContainer.Tiles.Any(p => p.TileType == TileTypeEnum.ModifyInstalled && p.Selected == false))
                    {
                        foreach (DtiTileControl tile in ProductTileContainer.Tiles.Where(p => p.TileType == TileTypeEnum.ModifyInstalled && p.Selected == false))
                        {
                            Global.AddToLog(Common.GetResourceString("AddingPrdUninstallLog"), tile.TileText);
                            // Uninstall entries are keyed by TileText, while tiles were matched by
                            // ProductTitleString; ToBeInstalled is false in both modify lists.
                            Global.ModifyUninstallProducts.Add(new ProductContainer() { ErrorInstalled = false, InstallComplete = false, PrdName = tile.TileText, ErrorDownloaded = false, Ismsi = XmlOps.ISProductMSI(tile.TileText), ToBeInstalled = false, UninstallString = "", ZipContainers = null });
                        }
                    }


                    if (ProductTileContainer.Tiles.Any(p => p.TileType != TileTypeEnum.ModifyInstalled && p.Selected == true))
                    {
                        foreach (DtiTileControl tile in ProductTileContainer.Tiles.Where(p => p.TileType != TileTypeEnum.ModifyInstalled && p.Selected == true))
                        {
                            Global.AddToLog(Common.GetResourceString("AddingPrdinstallLog"), tile.TileText);
                            Global.ModifyInstallProducts.Add(new ProductContainer() { ErrorInstalled = false, InstallComplete = false, PrdName = tile.TileText, ErrorDownloaded = false, Ismsi = XmlOps.ISProductMSI(tile.TileText), ToBeInstalled = false, UninstallString = "", ZipContainers = null });
                        }
                    }
                    // Nothing to add or remove means the selection equals the installed state,
                    // which is reported as no product selected.
                    if ((Global.ModifyInstallProducts.Count() + Global.ModifyUninstallProducts.Count()) > 0)
                    {
                        // Uses the net size, so heavy uninstalls can bring the required space down
                        // to zero.
                        GetTotalInstallSize();
                        if (MiscOps.CheckIfSpaceAvailable(totalInstallSize))
                        {
                            // Extracts the named embedded resource into the directory of the
                            // executing assembly; if that fails, the Noresource error names the
                            // file.
                            if (Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false))
                            {
                                if (DirectoryOps.CheckIfC1WindowsOpen())
                                {
                                    // If the user declines, nothing further happens and the page
                                    // stays as it is, with the lists already filled.
                                    if (Common.ShowYesNo("Error", "C1WinOpen"))
                                    {
                                        DirectoryOps.KillExplorerProcesses();
                                        navigateProgress();
                                    }
                                }
                                else
                                {
                                    navigateProgress();
                                }
                            }
                            else
                            {
                                Common.ShowOk("Error", "Noresource", false, "Interop.SHDocVw.dll", true);
                            }
                        }
                        else
                        {
                            Common.ShowOk("Error", "SpaceUnavailable", true);
                        }
                    }
                    else
                    {
                        Common.ShowOk("Error", "NoProductSelected", false, Common.GetResourceString("NoProductSelectedUninstallExtended"));
                    }
                }
                else
                {
                    Common.ShowOk("Error", "RAMUnavailable", true);
                }
            }
            else
            {
                Common.ShowOk("Error", "Vsopen", false, Common.GetResourceString("Vsclose"));
            }
        }

        /// <summary>
        /// Runs the install path. In order it checks the IsvsClosed condition, that no MSI is
        /// running, that at least one tile is selected, disk space, and free RAM, and it shows an
        /// error and stops at the first failure.
        /// </summary>
        private void PerformInstallation()
        {
            //create groups
            if (Global.ProductContainers == null)
                Global.ProductContainers = new List<ProductContainer>();
            Global.ProductContainers.Clear();

            if (Common.IsvsClosed())
            {
                if (Common.IsMsiNotRunning())
                {
                    if (ProductTileContainer.Tiles.Any(product => product.Selected == true))
                    {
                        // totalInstallSize is the value left by the last DisplayTotal call, which
                        // runs on load, on tile clicks and on select-all changes.
                        if (MiscOps.CheckIfSpaceAvailable(totalInstallSize))
                        {
                            if (MiscOps.CheckIfRamAvailable())
                            {
                                var checkedProducts = from p in ProductTileContainer.Tiles where p.Selected == true select p;
                                var selectedList = checkedProducts != null ? checkedProducts.ToList() : null;
                                // Proceeds only when at least one selected tile was found.
                                if (selectedList != null && selectedList.Count() != 0)
                                {
                                    var installedOlderVerProducts = from p in selectedList where p.TileType == TileTypeEnum.OlderVersion select p;
                                    var olderVerList = installedOlderVerProducts != null ? installedOlderVerProducts.ToList() : null;
                                    // If any selected product is an older installed version, the
                                    // whole selected list goes to ProductUpdateSelectionPage
                                    // instead of straight to the EULA.
                                    if (olderVerList != null && olderVerList.Count() > 0)
                                    {
                                        RemoveVisual();
                                        ProductUpdateSelectionPage page = new ProductUpdateSelectionPage(selectedList);
                                        this.NavigationService.Navigate(page);
                                    }
                                    else
                                    {
                                        ProceedInstallation(selectedList);
                                    }
                                }
                            }
                            else
                            {
                                Common.ShowOk("Error", "RAMUnavailable", true);
                            }
                        }
                        else
                        {
                            Common.ShowOk("Error", "SpaceUnavailable", true);
                        }
                    }
                    else
                    {
                        Common.ShowOk("Error", "NoProductSelected", true, Common.GetResourceString("NoProductSelectedExtended"));
                    }
                }
                else
                {
                    Common.ShowOk("Error", "MSIRunning", true, Common.GetResourceString("MSIRunningDesc"));
                }
            }
            else
            {
                Common.ShowOk("Error", "Vsopen", true, Common.GetResourceString("Vsclose"));
            }
        }

        //
        // Event handler fopr click on button "Next : Start Installation"
        //
        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {

            // Two separate mode checks; a mode that is neither Install nor Modify does nothing.
            if (Global.InstlMode == InstallMode.Install)
            {
                PerformInstallation();
            }
            if (Global.InstlMode == InstallMode.Modify)
            {
                PerformModification();
            }
        }



        //
        // Add selected products to the product containers
        // Navigate to Eula
        //
        private void ProceedInstallation(List<DtiTileControl> tiles)
        {
            // Appends to Global.ProductContainers, which PerformInstallation cleared;
            // ToBeInstalled is true here, unlike in the modify lists.
            foreach (DtiTileControl tile in tiles)
            {
                Global.AddToLog("ProductSelection", tile.TileText);
                Global.ProductContainers.Add(new ProductContainer() { ErrorInstalled = false, InstallComplete = false, PrdName = tile.TileText, ToBeInstalled = true, UninstallString = "", ZipContainers = null, Ismsi = XmlOps.ISProductMSI(tile.TileText), ErrorDownloaded = false });
            }
            if ((Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false)))
            {
                if (DirectoryOps.CheckIfC1WindowsOpen())
                {
                    // If the user declines, the containers stay filled and the page stays; the
                    // next attempt clears them first in PerformInstallation.
                    if (Common.ShowYesNo("Error", "C1WinOpen", true))
                    {
                        // Explorer processes are ended only after the user agrees, and only then
                        // does navigation continue.
                        DirectoryOps.KillExplorerProcesses();
                        navigatetoEula();
                    }
                }
                else
                {
                    navigatetoEula();
                }
            }
            else
            {
                Common.ShowOk("Error", "Noresource", false, "Interop.SHDocVw.dll", true);
            }

        }

        //
        // Remove tiles from ProductTileContiner when going back to first modyfuyinstall page
        //
        internal void RemoveVisual()
        {
            // Removes only the DtiTileControl children of mainGrid; any other children remain.
            Grid grid = ProductTileContainer.mainGrid;
            var tiles = grid.Children.OfType<DtiTileControl>();
            // Copies the children to a list first, because removing them while enumerating the
            // live Children collection would break the enumeration.
            var tileList = tiles != null ? tiles.ToList() : null;

            if (tileList != null && tileList.Count() > 0)
            {
                for (int i = 0; i < tileList.Count(); i++)
                {
                    DtiTileControl tile = tileList[i];
                    grid.Children.Remove(tile);
                }
            }
        }

        //
        // Event handler for mouse enter on pain panel
        //
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hovering the panel shows a fixed resource text; leaving it clears the same box that
            // tiles use.
            this.mainmessageBox.Text = Common.GetResourceString("StudioDescText");
        }

        //
        // Event handler for mouse leave from paint panel
        //
        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            this.mainmessageBox.Text = String.Empty;
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the link stored under the application resource key ContactUsLink through
            // Process.Start; a missing key throws a NullReferenceException on ToString.
            Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
        }

    }
}
