/*
 * User holds one row of the users table as container fields. Its status tells writeUser whether to
 * insert the row or update it. USERLIST keeps a private ABList of users and exposes no members.
 */
namespace peldaBex
{
    public class User
    {
        public UserStatus status;
        public NullableInt32Container UID = new NullableInt32Container();
        public StringContainer UFname = new StringContainer();
        public StringContainer ULname = new StringContainer();
        public StringContainer ULogin = new StringContainer();
        public StringContainer UPassword = new StringContainer();
        public StringContainer UPermission = new StringContainer();
        public NullableInt32Container UType = new NullableInt32Container();
        public StringContainer USignPass = new StringContainer();
        public StringContainer USignature = new StringContainer();
        public StringContainer ucode = new StringContainer();
        public NullableInt32Container ugroup = new NullableInt32Container();
        public NullableInt32Container ustartup = new NullableInt32Container();
        public StringContainer clientUid = new StringContainer();
        public BoolConverter uDNU = new BoolConverter();

        public User() { 
            // New users take the INSERT branch of writeUser. setUserClass switches loaded users to
            // Existing.
            status = UserStatus.New;
        }
    }

    public class USERLIST
    {

        private ABList<User> UserList = new ABList<User>();
    }
}
