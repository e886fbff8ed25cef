namespace log4net
{
    public static class l
    {
        /// <summary>
        /// Each holder asks log4net for a logger named after its own type.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(typeof(l));
    }

    public static class log
    {
        public static readonly ILog ErrorLog = LogManager.GetLogger(typeof(log));
    }

    public static class ImportWizardControlViewModelLogger
    {
        public static readonly ILog log = LogManager.GetLogger(typeof(ImportWizardControlViewModelLogger));
    }
}
