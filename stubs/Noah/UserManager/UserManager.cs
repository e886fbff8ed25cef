// Stand-in for the Noah host's UserManager: the Noah users kept in the in-memory Noah database behind BusinessAPI.
using Himsa.Noah.BusinessAPI;

namespace UserManager
{
    public class User
    {
        #region Properties

        public int UserID { get; set; }
        public string UserName { get; set; }
        public string Initials { get; set; }

        #endregion

        #region Internal Methods

        internal User Copy()
        {
            return (User)MemberwiseClone();
        }

        #endregion
    }

    public class UserManager
    {
        #region Fields

        private readonly BusinessAPI _businessApi;

        #endregion

        #region Constructor

        public UserManager(BusinessAPI businessApi)
        {
            _businessApi = businessApi;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The user with this ID, or null.
        /// </summary>
        public User GetUser(int userId)
        {
            return _businessApi.Database.GetUser(userId);
        }

        #endregion
    }
}
