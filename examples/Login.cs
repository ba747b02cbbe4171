using System;
using peldaBex;

namespace Examples
{
    static partial class Jobs
    {
        /// <summary>
        /// login &lt;login&gt; &lt;password&gt; [&lt;facility id&gt; [save &lt;permission&gt; &lt;group id&gt;]]: the
        /// application's sign-in at a facility through the query server named in xQueryClient.xml.
        /// With save, a new user of that facility is first written with UserModel.InsertOrUpdate and
        /// the user cache is read again from the database. After the caches load,
        /// UserModel.ReadUser(login, password) finds the user; its access to each menu item
        /// (UserModel.UserHasAccess) is printed, or the sign-in error.
        /// </summary>
        public static int Login(string[] args)
        {
            if (args.Length < 3 || (args.Length > 4 && (args.Length != 7 || args[4] != "save")))
            {
                Console.WriteLine("usage: Examples.exe login <login> <password> [<facility id> [save <permission> <group id>]]");
                return 1;
            }
            int? facility = null;
            if (args.Length > 3)
                facility = int.Parse(args[3]);
            BuildPersistent.ReadAllPersistent();
            GlobalData.Instance.Facility = facility;

            if (args.Length == 7)
            {
                UserDto user = new UserDto { ucode = args[1].ToUpper(), ULogin = args[1], Password = args[2], UFname = args[1], ULname = args[1], UPermission = args[5], ugroup = int.Parse(args[6]), facility = facility, Status = eStatus.New };
                int uid = UserModel.InsertOrUpdate(user);
                if (uid < 0)
                {
                    Console.WriteLine("user not saved");
                    return 2;
                }
                Console.WriteLine("saved user {0}", uid);
                UserModel.Reset();
                UserModel.ReadPersistent();
            }

            UserDto dto = UserModel.ReadUser(args[1], args[2]);
            if (dto == null)
            {
                Console.WriteLine(UserModel.ErrorLogin);
                return 2;
            }
            Console.WriteLine("signed in: user {0} {1} ({2}), permission {3}, facility {4}", dto.UID, dto.ucode, dto.FullName.Trim(), dto.UPermission, dto.FacilityName);
            foreach (MenuDto menu in MenuModel.Persistent)
                Console.WriteLine("menu {0} {1}: {2}", menu.m_id, menu.m_Item, UserModel.UserHasAccess(dto, menu.m_id.Value) ? "yes" : "no");
            return 0;
        }
    }
}
