namespace ZalleLor
{
    public partial class ContactResponse
    {
    }

    public partial class UserInfoResponse
    {
    }
}
