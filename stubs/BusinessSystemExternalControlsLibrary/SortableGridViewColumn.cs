// Stand-in for the host's BusinessSystemExternalControlsLibrary: a GridView column that knows the patient field it shows, so the list can sort by it.
using System.Windows.Controls;

namespace BusinessSystemExternalControlsLibrary
{
    public class SortableGridViewColumn : GridViewColumn
    {
        #region Properties

        public string ColumnName { get; set; }

        #endregion
    }
}
