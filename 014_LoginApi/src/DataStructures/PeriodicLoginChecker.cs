/*
 * A System.Timers.Timer that fires at the given millisecond interval and carries the login info it
 * was built with.
 */
using LoginApi.Interfaces;
using System.Timers;
using LoginApi.Utils;

namespace LoginApi.DataStructures
{
    class PeriodicLoginChecker : Timer
    {
        public ILoginInfo LoginInfo { get; private set; }
        public ApiUserInfo ApiUserInfo { get; private set; }

        public PeriodicLoginChecker(ILoginInfo loginInfo, int milliseconds)
            : base(milliseconds)
        {
            LoginInfo = loginInfo;
        }
    }
}
