// Stand-in for the host's CommonControlsLibrary: Noah4MessageModel is one message of the status bar's message list
// (the library only holds a list of them).
namespace CommonControlsLibrary.Model
{
    public class Noah4MessageModel
    {
    }
}
