/*
 * User record with id, email, Pass, name, company and a disabled flag.
 */
namespace AlveRo.Gui
{
    public class User
    {
        public int UserId { get; set; }

        public string Email { get; set; }

        public string Pass { get; set; }

        public string Name { get; set; }

        public string Company { get; set; }

        public bool Disabled { get; set; }
    }
}
