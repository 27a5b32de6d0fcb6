namespace AuthenticationManager
{
    /// <summary>
    /// Why a parse came back without links. None also covers pages that simply gave none.
    /// </summary>
    public enum AuthenticationNeededReason
    {
        None,
        NoAuth,
        Forbidden,
        PrivateAccount
    }
}
