using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace GrapeCity.Installers.EvteVexWebInstaller.Controls
{
    /// <summary>
    /// Interaction logic for DtiTileContainerControl.xaml: lays the tiles out in mainGrid, row by row.
    /// </summary>
    public partial class DtiTileContainerControl : UserControl
    {
        private int _rows;
        private int _columns;
        private List<DtiTileControl> _tiles;

        public DtiTileContainerControl()
        {
            InitializeComponent();
        }

        public int Rows
        {
            get { return _rows; }
            set { _rows = value; LayoutTiles(); }
        }

        public int Columns
        {
            get { return _columns; }
            set { _columns = value; LayoutTiles(); }
        }

        public List<DtiTileControl> Tiles
        {
            get { return _tiles; }
            set { _tiles = value; LayoutTiles(); }
        }

        /// <summary>
        /// Fills Rows x Columns cells in order, adding rows when there are more tiles than cells. The same
        /// tiles are shown by several pages, so each is first taken out of the panel it is still in.
        /// </summary>
        private void LayoutTiles()
        {
            mainGrid.Children.Clear();
            mainGrid.RowDefinitions.Clear();
            mainGrid.ColumnDefinitions.Clear();
            if (_tiles == null || _columns < 1)
                return;

            int rows = Math.Max(_rows, (_tiles.Count + _columns - 1) / _columns);
            for (int row = 0; row < rows; row++)
                mainGrid.RowDefinitions.Add(new RowDefinition());
            for (int column = 0; column < _columns; column++)
                mainGrid.ColumnDefinitions.Add(new ColumnDefinition());

            for (int i = 0; i < _tiles.Count; i++)
            {
                DtiTileControl tile = _tiles[i];
                (tile.Parent as Panel)?.Children.Remove(tile);
                Grid.SetRow(tile, i / _columns);
                Grid.SetColumn(tile, i % _columns);
                mainGrid.Children.Add(tile);
            }
        }
    }
}
