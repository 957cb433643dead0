/*
 * Both logins serialize a Login built from their arguments and send it to the same /auth/login
 * path through Generic.Post. They differ only in which Login constructor they use.
 */
using System;
using WelsaTro.Types;
using Newtonsoft.Json;

namespace WelsaTro.Api
{
    public static class Authentication
    {
        public static User Login(string cloud_ep, String email, String password)
        {
            Login Login = new Login(email, password);
            string JsonLogin = JsonConvert.SerializeObject(Login);
            NetResponse response = Generic.Post(cloud_ep + "/auth/login", JsonLogin);

            // A failed call returns a default User rather than null, so callers can spot a failed
            // login only by its empty fields.
            if (response.success)
            {
                User user = JsonConvert.DeserializeObject<User>(response.content);
                return user;
            }
                

            else
                return new User();

        }

        public static User TerminalLogin(string cloud_ep, int identifier, int pin, int terminal_id, string day_pass)
        {
            // The terminal form identifies by number, PIN, terminal id and day pass instead of
            // email and password.
            Login Login = new Login(identifier, pin, terminal_id, day_pass);
            string JsonLogin = JsonConvert.SerializeObject(Login);
            NetResponse response = Generic.Post(cloud_ep + "/auth/login", JsonLogin);

            if (response.success)
            {
                
                User user = JsonConvert.DeserializeObject<User>(response.content);
              
                return user;
            }
              

            else
                return new User();

        }
    }
}
