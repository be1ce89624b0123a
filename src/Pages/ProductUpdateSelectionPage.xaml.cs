/*
 * Shows a wizard page where the user picks which older-version products to update, then starts the
 * install. The constructor gets the whole product list and keeps it in _allProducts, but shows and
 * listens to only the OlderVersion tiles. Tile clicks add tiles to that list or remove them from
 * it, and switch the start button on or off. Starting builds Global.ProductContainers from the
 * list, extracts an interop DLL and, if needed, closes Explorer windows after the user agrees,
 * before moving on to the EULA page.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Controls;
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Operations;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Microsoft.Win32;
using System.IO;
using System.Windows.Markup;
using System.Reflection;

namespace GrapeCity.Installers.EvteVexWebInstaller.Pages
{
    public partial class ProductUpdateSelectionPage : Page
    {
        List<DtiTileControl> _olderversionProducts = new List<DtiTileControl>();
        List<DtiTileControl> _allProducts = new List<DtiTileControl>();

        public ProductUpdateSelectionPage(List<DtiTileControl> prds)
        {
            this.InitializeComponent();
            GraphicOps.AnimateSize(550, 900, AnimationMode.Medium);
            // This keeps the caller's list object itself, not a copy, so later Add and Remove
            // calls also change the caller's list.
            _allProducts = prds;
            _olderversionProducts = prds.Where(p => p.TileType == TileTypeEnum.OlderVersion).ToList();
            // The expression is half the count rounded up, so it is positive for any non-empty
            // list: 3 tiles give 3/2 + 3%2 = 2, so Rows becomes 1, and 0 tiles give 0.
            ProductTileContainer.Rows = (_olderversionProducts.Count / 2 + _olderversionProducts.Count % 2) > 0 ? 1 : 0;
            ProductTileContainer.Columns =  _olderversionProducts.Count > 1 ? 3 : 1;
            ProductTileContainer.Tiles = _olderversionProducts;
            foreach (DtiTileControl tile in ProductTileContainer.Tiles)
            {
                tile.TileButtonClicked += Tile_TileButtonClicked;
            }

        }

        private void Tile_TileButtonClicked(object sender, EventArgs e)
        {
            DtiTileControl tile = (DtiTileControl)sender;
            if (!tile.Selected)
            {
                // Removal matches the tile by reference, while the add check below matches by
                // TileText, so two tiles with the same text are never both listed.
                _allProducts.Remove(tile);
            }
            if (tile.Selected && !_allProducts.Any(p => p.TileText == tile.TileText))
            {
                _allProducts.Add(tile);
            }
            // _allProducts also holds the non-older tiles passed to the constructor, so the button
            // can stay enabled even with no older tile selected.
            btnStartInstall.IsEnabled = _allProducts.Count() > 0;
            btnStartInstall.Style = (_allProducts.Count()>0)?(Application.Current.Resources["Wizard1BtnStyleEnabled"] as Style) : ( Application.Current.Resources["Wizard1BtnStyleDisabled"] as Style );
           
        }

        private void btnHome_Click(object sender, RoutedEventArgs e)
        {
            RemoveVisual();
            ProductSelectionPage pg = new ProductSelectionPage();
            this.NavigationService.Navigate(pg);
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            ExitPage pg = new ExitPage();
            pg.Exited += new ExitPage.ExitedEventHandler(Exitpage_Exited);
            this.NavigationService.Navigate(pg);
        }
        
        /// <summary>
        /// Runs when the exit page raises Exited, and only then are the tiles detached from this
        /// page's grid.
        /// </summary>
        void Exitpage_Exited(object sender, EventArgs e)
        {
            RemoveVisual();
        }
        private void btnStartInstall_Click(object sender, RoutedEventArgs e)
        {
            ProceedInstallation();
        }

        private void contactusblock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(Application.Current.Resources["ContactUsLink"].ToString());
        }

        internal void RemoveVisual()
        {
            Grid grid = ProductTileContainer.mainGrid;
            // The tiles are copied to a list first, because removing them from grid.Children while
            // enumerating that collection would fail.
            List<DtiTileControl> tiles = grid.Children.OfType<DtiTileControl>().ToList();
            if (tiles != null && tiles.Count() > 0)
            {
                for (int i = 0; i < tiles.Count(); i++)
                {
                    DtiTileControl child = tiles[i];
                    grid.Children.Remove(child);
                }

            }
        }
        
        private void navigatetoEula()
        {
            RemoveVisual();
            EulaPage pg = new EulaPage();
            this.NavigationService.Navigate(pg);
        }
        
        private void ProceedInstallation()
        {
            // The list is cleared first, so pressing start again does not add duplicate
            // containers.
            Global.ProductContainers.Clear();
            foreach (DtiTileControl tile in _allProducts)
            {  
                    Global.AddToLog(Common.GetResourceString("AddingPrdinstallLog"), tile.TileText, null);
                    Global.ProductContainers.Add(new ProductContainer { ErrorInstalled = false, InstallComplete = false, PrdName = tile.TileText, ToBeInstalled = true, UninstallString = "", ZipContainers = null, Ismsi = XmlOps.ISProductMSI(tile.TileText), ErrorDownloaded=false });
            }

            // Installation continues only if the interop DLL is extracted next to the running
            // assembly.
            if (Xtraction.ExtractResourceByName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GrapeCity.Installers.EvteVexWebInstaller.dll.Interop.SHDocVw.dll", "Interop.SHDocVw.dll", false))
            {
                if(DirectoryOps.CheckIfC1WindowsOpen())
                {
                    // If the user declines, the method returns and the page stays open.
                    if (!Common.ShowYesNo("Error", "C1WinOpen", true, ""))
                    {
                        return;
                    }
                    else
                    {
                        // The user agreed, so Explorer processes are ended before moving on to the
                        // EULA.
                        DirectoryOps.KillExplorerProcesses();
                        navigatetoEula();
                        return;
                    }
                }
                else
                {
                    navigatetoEula();
                    return;
                }

            }
            else
            {
                // Extraction failed, so an error is shown and no navigation happens.
                Common.ShowOk("Error", "Noresource", false, "Interop.SHDocVw.dll",true,false);
            }
        }
    }
}
