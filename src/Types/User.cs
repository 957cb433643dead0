/*
 * Immutable user record, set only through its constructor: id, email, identifier, active and staff
 * flags, phone number and a token. A default value leaves the strings null and the numbers zero.
 */
namespace WelsaTro.Types
{
    public readonly struct User
    {
        public readonly int id;
        public readonly string email;
        public readonly int identifier;
        public readonly bool is_active;
        public readonly bool is_staff;
        public readonly string phone_number;
        public readonly string token;

        public User(int id, string email, int identifier, bool is_active, bool is_staff, string phone_number, string token)
        {
            this.id = id;
            this.email = email;
            this.identifier = identifier;
            this.is_active = is_active;
            this.is_staff = is_staff;
            this.phone_number = phone_number;
            this.token = token;
        }
    }
}
