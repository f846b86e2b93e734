/*
 * Creates a new LoginApiProvider, each with separate login state, on every call.
 */
using LoginApi.LoginApi;
using LoginApi.Interfaces;

namespace LoginApi
{
    public static class LoginApiFactory
    {
        public static ILoginApiProvider GetLoginApiProvider()
        {
            return new LoginApiProvider();
        }
    }
}
