namespace peldaBex
{
    /// <summary>
    /// Who a fax printer sends a report to (bits of fax_flags): the same bits as the output flags
    /// of xOutPutFlags.
    /// </summary>
    public enum FaxOptions
    {
        fxOrderingPhysician = xOutPutFlags.xOrderingPhysician,
        fxPrimaryPhysician = xOutPutFlags.xPrimaryPhysician,
        fxCopiedPhysician = xOutPutFlags.xCopyToPhysician,
        fxOrderingLocation = xOutPutFlags.xDrawLocation,
        fxPrimaryLocation = xOutPutFlags.xPatientLocation
    }
}
