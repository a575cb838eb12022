// Stand-in for the dispensing program's sign-in: it is not rebuilt here. It keeps the signed-in
// user in memory, checks no password, and raises the login and logout events the recipe
// controls listen to.
using Garretor.User.Entities.User;
using Garretor.User.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Garretor.User
{
    /// <summary>
    /// 用户管理
    /// </summary>
    public interface IUserManager
    {
        UserInfo? CurrentUserInfo { get; }

        event EventHandler<UserInfo>? OnUserLoginChanged;

        event EventHandler<UserInfo>? OnUserLogoutChanged;

        Task<List<UserInfo>> GetVisibleUserList();
    }

    /// <summary>
    /// 全局用户管理
    /// </summary>
    public static class GlobalUserManager
    {
        public static UserManager Instance { get; } = new UserManager();
    }

    /// <summary>
    /// 用户管理（替身）：登录即成功，用户只保存在内存中。
    /// </summary>
    public class UserManager : IUserManager
    {
        private readonly List<UserInfo> _users = new List<UserInfo>();

        public UserInfo? CurrentUserInfo { get; private set; }

        public event EventHandler<UserInfo>? OnUserLoginChanged;

        public event EventHandler<UserInfo>? OnUserLogoutChanged;

        public Task<List<UserInfo>> GetVisibleUserList()
        {
            lock (_users)
            {
                return Task.FromResult(new List<UserInfo>(_users));
            }
        }

        public void Login(string username, RoleType role)
        {
            var user = new UserInfo { Username = username, Dicname = username, Role = role };
            lock (_users)
            {
                _users.RemoveAll(x => x.Username == username);
                _users.Add(user);
            }
            CurrentUserInfo = user;
            OnUserLoginChanged?.Invoke(this, user);
        }

        public void Logout()
        {
            var user = CurrentUserInfo;
            CurrentUserInfo = null;
            if (user != null)
            {
                OnUserLogoutChanged?.Invoke(this, user);
            }
        }
    }
}

namespace Garretor.User.Entities.User
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        public string Username { get; set; } = "";

        public string Dicname { get; set; } = "";

        public Garretor.User.Enums.RoleType Role { get; set; }
    }
}

namespace Garretor.User.Enums
{
    /// <summary>
    /// 用户角色
    /// </summary>
    public enum RoleType
    {
        Sysmaintainer,
        Administrator,
        Operator,
        Engineer,
        Examiner,
        IOTest,
        Visitor,
    }
}
