// The account routes of the API stand-in: email change, password reset and username reminder. The email and
// password parameters arrive encrypted with the key and salt each client screen uses; they are read as given.
using System.Security.Cryptography;
using System.Text;
using Garmerio.API.Models.User;

namespace ApiServer
{
    public static partial class ApiServerApp
    {
        static partial void MapAccount(Action<string, string, Func<Call, Answer>> map)
        {
            map("GET", "auth/email/request", RequestEmailChange);
            map("GET", "auth/email/submit", SubmitEmailChange);
            map("GET", "auth/password/request", RequestPasswordChange);
            map("GET", "auth/password/submit", SubmitPasswordChange);
            map("GET", "member/username", RequestUsername);
        }

        /// <summary>The inverse of the clients' AES-256-CBC encryption (key and IV from the key and salt by PBKDF2-SHA256).</summary>
        private static string Decrypt(string value, string key, string salt)
        {
            try
            {
                byte[] derived = Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(key), SHA256.HashData(Encoding.UTF8.GetBytes(salt)), 10000, HashAlgorithmName.SHA256, 48);
                using var aes = Aes.Create();
                aes.Key = derived[..32];
                return Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(value ?? string.Empty), derived[32..], PaddingMode.PKCS7));
            }
            catch (Exception e) when (e is CryptographicException || e is FormatException) { return null; }
        }

        private static UserBase UserByEmail(Call call, string email, string type = null) =>
            call.Store.Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase) && (type == null || u.GetType().Name == type));

        private static Answer RequestEmailChange(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            string email = Decrypt(call.Q("email"), "ENCRYPTION_KEY_PLACEHOLDER", "ENCRYPTION_IV_PLACEHOLDER");
            if (string.IsNullOrWhiteSpace(email)) { return Answer.Fail(400, "An email address is required"); }
            if (UserByEmail(call, email) != null) { return Answer.Fail(409, "That email address is already in use"); }
            Store.Mail(email, "Confirm your new email address", "Your code: " + call.Store.IssueCode("email", email));
            return Answer.Ok(true);
        }

        private static Answer SubmitEmailChange(Call call)
        {
            if (call.User == null) { return Answer.Fail(401, "Sign in first"); }
            string email = Decrypt(call.Q("email"), "", "");
            if (!call.Store.CodeMatches("email", email, call.Q("code"))) { return Answer.Fail(400, "That code is not valid for this email address"); }
            if (UserByEmail(call, email) != null) { return Answer.Fail(409, "That email address is already in use"); }
            call.User.Email = email;
            call.Store.RemoveCode("email", email);
            return Answer.Ok(true);
        }

        private static Answer RequestPasswordChange(Call call)
        {
            string email = Decrypt(call.Q("email"), "<ENCRYPTION_KEY>", "<ENCRYPTION_SALT>");
            if (UserByEmail(call, email, call.Q("type")) == null) { return Answer.Fail(404, "That email is not associated with any users"); }
            Store.Mail(email, "Reset your password", "Your code: " + call.Store.IssueCode("password", email));
            return Answer.Ok(true);
        }

        private static Answer SubmitPasswordChange(Call call)
        {
            string email = Decrypt(call.Q("email"), "API_ENTROPY_KEY_PLACEHOLDER", "API_ENTROPY_IV_PLACEHOLDER");
            string password = Decrypt(call.Q("password"), "API_ENTROPY_KEY_PLACEHOLDER", "API_ENTROPY_IV_PLACEHOLDER");
            UserBase user = UserByEmail(call, email, call.Q("type"));
            if (user == null || !call.Store.CodeMatches("password", email, call.Q("code"))) { return Answer.Fail(400, "That code is not valid for this email address"); }
            if (string.IsNullOrEmpty(password)) { return Answer.Fail(400, "A password is required"); }
            user.Password = Store.Hash(password);
            call.Store.RemoveCode("password", email);
            return Answer.Ok(true);
        }

        private static Answer RequestUsername(Call call)
        {
            string email = Decrypt(call.Q("email"), "", "");
            UserBase user = UserByEmail(call, email, call.Q("type"));
            if (user == null) { return Answer.Fail(404, "That email is not associated with any users"); }
            Store.Mail(email, "Your username", "Your username is " + user.Username);
            return Answer.Ok(true);
        }
    }
}
