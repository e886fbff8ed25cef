// Stand-in for the host's BusinessSystemExternalControlsLibrary: the views the patient manager can switch to.
namespace BusinessSystemExternalControlsLibrary
{
    public enum ViewTypeEnum
    {
    }
}
