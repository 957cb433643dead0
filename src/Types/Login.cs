namespace WelsaTro.Types
{
    /// <summary>
    /// Immutable credentials in one of two shapes: email and password, or identifier, PIN, terminal
    /// id and day pass.
    /// </summary>
    public readonly struct Login
    {
        public readonly int identifier;
        public readonly int pin;
        public readonly int terminal_id;
        public readonly string day_pass;
        public readonly string email;
        public readonly string password;

        public Login(string email, string password)
        {
            // Fields not used by this login shape are left at 0 or empty so every field is
            // assigned.
            this.email = email;
            this.password = password;
            identifier = 0;
            pin = 0;
            terminal_id = 0;
            day_pass = string.Empty;
        }

        public Login(int identifier, int pin, int terminal_id, string day_pass)
        {
            this.identifier = identifier;
            this.pin = pin;
            this.terminal_id = terminal_id;
            this.day_pass = day_pass;
            email = "";
            password = "";
        }
    }
}
