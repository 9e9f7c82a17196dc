namespace accservice.AcceleService.Model
{
    /// <summary>
    /// Result codes for the network filter setup; 0 means success.
    /// </summary>
    public enum NetFilterStatus
    {
        OK = 0,
        Err = 1,
        CertificateError = 2,
        NotFoundNetfilter = 3,
        FileMissing = 4,
        SystemErrNotFoundPath = 5,
        NetFilterConflict = 6,
        NetFilterLEConflict = 7,
        /// <summary>
        /// Driver setup found nothing to report; the start goes on.
        /// </summary>
        None = 8,
    }
}
