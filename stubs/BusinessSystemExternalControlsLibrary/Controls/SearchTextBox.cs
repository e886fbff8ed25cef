// Stand-in for the host's BusinessSystemExternalControlsLibrary: the patient list's search box, a plain TextBox that carries its search mode.
using System.Windows;
using System.Windows.Controls;

namespace BusinessSystemExternalControlsLibrary.Controls
{
    public class SearchTextBox : TextBox
    {
        #region Dependency Properties

        public static readonly DependencyProperty SearchModeProperty =
            DependencyProperty.Register("SearchMode", typeof(SearchMode), typeof(SearchTextBox),
                new FrameworkPropertyMetadata(SearchMode.Normal));

        public SearchMode SearchMode
        {
            get { return (SearchMode)GetValue(SearchModeProperty); }
            set { SetValue(SearchModeProperty, value); }
        }

        #endregion
    }
}
