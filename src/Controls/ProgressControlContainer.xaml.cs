/*
 * Shows one ProgressControl per entry in Global.ProductContainers, stacked in rows of MainGrid.
 * The constructor clears the children, adds one row definition per product, then adds the
 * controls; row count and control count match because both steps walk the same collection. With no
 * products, both steps return early and the grid stays empty.
 */
using GrapeCity.Installers.EvteVexWebInstaller.Containers;
using GrapeCity.Installers.EvteVexWebInstaller.Variables;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for ProgressControlContainer.xaml
    /// </summary>
    public partial class ProgressControlContainer : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressControlContainer"/> class.
        /// </summary>
        public ProgressControlContainer()
        {
            InitializeComponent();

            ClearTiles();
            // Rows must exist before PopulateGrid assigns them; otherwise WPF clamps each
            // out-of-range Grid.Row to the last row and the controls overlap.
            CreateGridStructure();
            PopulateGrid();
        }

        /// <summary>
        /// Clears the tiles.
        /// </summary>
        private void ClearTiles()
        {
            try { MainGrid.Children.Clear(); }
            catch { }
        }

        /// <summary>
        /// Creates the grid structure.
        /// </summary>
        void CreateGridStructure()
        {
            try
            {
                if (!Global.ProductContainers.Any())
                    return;
                for (int row = 0; row < Global.ProductContainers.Count(); row++)
                {
                    RowDefinition rd = new RowDefinition();
                    MainGrid.RowDefinitions.Add(rd);
                }
            }
            catch { }
        }

        /// <summary>
        /// Populates the grid.
        /// </summary>
        void PopulateGrid()
        {
            int currentRow = 0;

            if (!Global.ProductContainers.Any())
                return;
            // Select is lazy: each ProgressControl is built from the product's PrdName only as the
            // loop reaches it.
            IEnumerable<ProgressControl> productcontrols = Global.ProductContainers.Select(prd => new ProgressControl(prd.PrdName));
            foreach (ProgressControl control in productcontrols)
            {
                MainGrid.Children.Add(control);
                Grid.SetColumn(control, 0);
                Grid.SetRow(control, currentRow);
                // E.g. the third product gets row 2.
                currentRow++;
            }
        }
    }
}
