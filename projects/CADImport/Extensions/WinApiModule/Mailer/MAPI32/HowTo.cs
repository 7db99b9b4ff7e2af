namespace CADImport.Extensions.WinApiModule.Mailer.MAPI32
{
    /// <summary>
    /// Values 0 to 3 follow the MAPI recipient class numbering, so keep the order.
    /// </summary>
    internal enum HowTo
    {
        MAPI_ORIG,
        MAPI_TO,
        MAPI_CC,
        MAPI_BCC
    }
}
