/*
 * Plain holder for whether a user is authenticated and their name.
 */
namespace MapMyTime.Classes
{
    public class UserInfo
    {
        public bool IsAuthenticated { get; set; }

        public string Name { get; set; }
    }
}
