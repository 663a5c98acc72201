namespace GarteLix
{
    /// <summary>
    /// 登录状态. The callers name the same three states under several names: not logged in
    /// (NotLogin, NotLoggedIn, Local: only the local user data), logged in to the account server
    /// (Online, Login, Logined, LoggedIn, IsLogin), and offline (the last local user, no server).
    /// Vip is set by no caller.
    /// </summary>
    public enum LoginStatus
    {
        NotLogin = 0,
        NotLoggedIn = NotLogin,
        Local = NotLogin,
        Online = 1,
        Login = Online,
        Logined = Online,
        LoggedIn = Online,
        IsLogin = Online,
        Offline = 2,
        Vip = 3
    }

    /// <summary>用户窗口中显示的视图</summary>
    public enum UserWindowView
    {
        Login,
        Register,
        RetrievePassword
    }
}
