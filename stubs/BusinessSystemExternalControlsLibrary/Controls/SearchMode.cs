// Stand-in for the host's BusinessSystemExternalControlsLibrary: how the patient list's search box searches (Normal: on request; SimpleSearch: all patients are listed and the text filters them).
namespace BusinessSystemExternalControlsLibrary.Controls
{
    public enum SearchMode
    {
        Normal,
        SimpleSearch
    }
}
