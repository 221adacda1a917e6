/*
 * Reply carrying the list of users for a GetUsers request.
 */
using System.Collections.Generic;

namespace AlveRo.Gui
{
    public class GetUsersResponse : ResponseBase
    {
        public List<User> Users { get; set; }

        public GetUsersResponse() : base()
        {
        }
    }
}
