namespace telbevo.Data
{
    /// <summary>
    /// The numbers are sparse, so they presumably match server-side ids. Do not renumber them.
    /// </summary>
    internal static class EnumReportTypes
    {
        internal const int TAG = 1;
        internal const int Generic = 2;
        internal const int Mirovo = 3;
        internal const int Prirodex = 7;
        internal const int Garderen = 10;
        /// <summary>
        /// The job log, which like TAG and Generic carries no customer name (CreateReportPage); its
        /// verified report needs no customer review.
        /// </summary>
        internal const int JobLog = 17;
        internal const int Brabera = 18;
        internal const int Unskilled = 255;
    }
}
