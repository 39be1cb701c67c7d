namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// One entry of the shared category list.
    /// </summary>
    public struct MsgCatInfo
    {
        public int SMSVenderId;
    }
}
