namespace eBuzz.BaseClassesNStructs
{
    /// <summary>
    /// Keys a subscription by user id and group id.
    /// </summary>
    public struct UserInfoKey
    {
        public string UserId;
        public string GroupId;
    }

    /// <summary>
    /// One subscriber, as the engine registers it in a category's subscription list.
    /// </summary>
    public class UserInfo
    {
    }
}
