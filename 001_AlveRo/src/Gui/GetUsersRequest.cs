/*
 * Request asking for the user list, tagged with its own type name.
 */
namespace AlveRo.Gui
{
    public class GetUsersRequest : RequestBase
    {
        public static readonly string TypeName = "GetUsers";

        public GetUsersRequest() : base()
        {
            RequestType = GetUsersRequest.TypeName;
        }
    }
}
