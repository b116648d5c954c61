using Xamarin.Forms;

namespace LandeRel.Common.Views
{
    /// <summary>
    /// Holds the result of one grid layout pass: visible children and how they split into rows and
    /// columns of equal cells.
    /// </summary>
    struct LayoutData
    {
        /// <summary>
        /// Gets the number of visible child elements.
        /// </summary>
        public int VisibleChildCount { get; private set; }

        /// <summary>
        /// Gets the size of the cell used in the grid layout.
        /// </summary>
        public Size CellSize { get; private set; }

        /// <summary>
        /// Gets the number of rows in the grid layout.
        /// </summary>
        public int Rows { get; private set; }

        /// <summary>
        /// Gets the number of columns in the grid layout.
        /// </summary>
        public int Columns { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LandeRel.Common.Views.LayoutData"/> struct.
        /// </summary>
        /// <param name="visibleChildCount">Visible child count.</param>
        /// <param name="cellSize">Cell size.</param>
        /// <param name="rows">Row count.</param>
        /// <param name="columns">Column count.</param>
        public LayoutData(int visibleChildCount, Size cellSize, int rows, int columns) : this()
        {
            // For example, 7 visible children in 3 columns would need 3 rows, the last one partly
            // filled.
            VisibleChildCount = visibleChildCount;
            CellSize = cellSize;
            Rows = rows;
            Columns = columns;
        }
    }
}
