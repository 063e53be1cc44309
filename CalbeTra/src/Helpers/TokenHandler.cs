/*
 * Obtains an access token for a user. A supplied token is reused while its JWT expiry is still in
 * the future; otherwise DpEdoksHandler logs in and its static token is taken. Results come back as
 * a tuple of success flag, token and error message.
 */
using NorneFen;
using NorneFen.BusinessObjects;
using System.IdentityModel.Tokens.Jwt;

namespace CalbeTra.Helpers
{
    public class TokenHandler
    {
        public DpSettings Settings { get; set; }

        public bool CheckDateFromToken(string token)
        {
            if (token == null) { return false; }

            // The token is only parsed to read its expiry, and its signature is not checked here.
            var jwtToken = new JwtSecurityToken(token);
            return DateTime.UtcNow < jwtToken.ValidTo;
        }

        public Tuple<bool, string, string> CheckToken(string username, string password, string url, string token, string appId, string osVersion, string computerName)
        {
            // appId moves to the last position here to match SendCredentialToEdex's parameter
            // order.
            return SendCredentialToEdex(username, password, url, token, osVersion, computerName, appId);
        }

        public Tuple<bool, string, string> SendCredentialToEdex(string email, string password, string url, string token, string osVersion, string computerName, string appId)
        {
            string adjustedToken = string.Empty;

            if (!string.IsNullOrEmpty(token))
            {
                if (CheckDateFromToken(token))
                {
                    return new Tuple<bool, string, string>(true, token, string.Empty);
                }
            }

            DpEdoksHandler edoksHandler = new(url);
            bool check = false;
            try
            {
                edoksHandler.Login(email, password, appId, computerName, osVersion);

                adjustedToken = DpEdoksHandler.token;
                check = true;
            }
            catch (Exception e)
            {
                // Any login failure becomes (false, empty token, exception message) instead of
                // propagating to the caller.
                return new Tuple<bool, string, string>(false, string.Empty, e.Message);
            }

            return new Tuple<bool, string, string>(check, adjustedToken, string.Empty);
        }
    }
}
