// Stand-in for the host's CommonControlsLibrary: Noah4MessageModel is one message of the status bar's message list.
using System;

namespace CommonControlsLibrary.Model
{
    public class Noah4MessageModel
    {
        #region Properties

        public string Message { get; set; }

        public DateTime CreateDate { get; set; }

        #endregion
    }
}
