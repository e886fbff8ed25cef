// Stand-in for the host's BusinessSystemExternalControlsLibrary: a GridView column that knows the patient field it shows, so the list can sort by it.
using System.Windows;
using System.Windows.Controls;

namespace BusinessSystemExternalControlsLibrary
{
    public class SortableGridViewColumn : GridViewColumn
    {
        #region Dependency Properties

        public static readonly DependencyProperty ColumnNameProperty =
            DependencyProperty.Register("ColumnName", typeof(string), typeof(SortableGridViewColumn),
                new FrameworkPropertyMetadata(null));

        public string ColumnName
        {
            get { return (string)GetValue(ColumnNameProperty); }
            set { SetValue(ColumnNameProperty, value); }
        }

        #endregion
    }
}
