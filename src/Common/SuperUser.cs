namespace WelvaZa.EnviroCom.Common
{
    public static class SuperUser
    {
        private static string _superUserLogin = "root";
        private static string _superUserPassword = "<super-user-password>";
        private static bool _isActive = true;

        public static string Login
        {
            get
            {
                if (string.IsNullOrEmpty(_superUserLogin))
                {
                    return "";
                }
                return _superUserLogin;
            }
        }

        public static string Password
        {
            get
            {
                if (string.IsNullOrEmpty(_superUserPassword))
                {
                    return "";
                }
                return _superUserPassword;
            }
        }

        public static bool IsActive
        {
            get { return _isActive; }
        }
    }
}
