using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace UpdaterTool
{
    /// <summary>
    /// The result of a sign-in: who, whether it counts, and the subscription it found.
    /// </summary>
    public class UserIdentity : IIdentity
    {
        public enum ResultType
        {
            Success, Banned, FailAccountExpired, TrialExpired, NoAuthDone, FailWrongUsernameOrPassword
        }

        public enum LoginType
        {
            Server, Trial
        }

        public const int TrialPeriodInDays = 30;

        public string Name { get; internal set; }
        public string AuthenticationType { get { return Login.ToString(); } }
        public LoginType Login { get; internal set; }
        public bool IsAuthenticated { get; internal set; }
        public bool? IsSubscriptionExpired { get; internal set; }
        public ResultType AuthResult { get; internal set; }
        public string AuthMessage { get; internal set; }
        public string AuthUrl { get; internal set; }
        public string AuthUrlText { get; internal set; }
        public LicenseStatus LicenseStatus { get; internal set; }
        public DateTime? SubscriptionEndDate { get; internal set; }
    }

    /// <summary>
    /// Signs a user in on construction and becomes the thread's principal, failed attempts
    /// included; an authenticated identity is also kept for every other thread.
    /// </summary>
    public class UserPrincipal : IPrincipal
    {
        static UserIdentity _loggedIdentity;
        readonly UserIdentity _identity;

        public UserPrincipal(string username, string password, UserIdentity.LoginType loginType, bool saveCredentials)
        {
            _identity = new UserIdentity { Name = username, Login = loginType, AuthResult = UserIdentity.ResultType.NoAuthDone, LicenseStatus = LicenseStatus.None };
            if (loginType == UserIdentity.LoginType.Trial)
            {
                TrialLogin();
            }
            else
            {
                ServerLogin(password);
            }
            Thread.CurrentPrincipal = this;
            if (_identity.IsAuthenticated)
            {
                _loggedIdentity = _identity;
                if (saveCredentials)
                {
                    Storage.SetStorageKey(Storage.ElementSelect.Username, username);
                    Storage.SetStorageKey(Storage.ElementSelect.Password, password);
                }
            }
        }

        internal static UserIdentity LoggedIdentity
        {
            get { return _loggedIdentity; }
        }

        public IIdentity Identity
        {
            get { return _identity; }
        }

        public bool IsInRole(string role)
        {
            return false;
        }

        /// <summary>
        /// Valid for 30 days from the stored start date; a missing, unreadable or future date
        /// counts as expired.
        /// </summary>
        void TrialLogin()
        {
            DateTime start;
            bool known = DateTime.TryParseExact(Storage.GetStorageKey(Storage.ElementSelect.TrialStartDate), Storage.TrialDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out start);
            _identity.SubscriptionEndDate = start.AddDays(UserIdentity.TrialPeriodInDays);
            bool valid = known && start <= DateTime.Now && DateTime.Now < _identity.SubscriptionEndDate;
            _identity.IsAuthenticated = valid;
            _identity.IsSubscriptionExpired = !valid;
            _identity.AuthResult = valid ? UserIdentity.ResultType.Success : UserIdentity.ResultType.TrialExpired;
            _identity.LicenseStatus = valid ? LicenseStatus.Trial : LicenseStatus.Expired;
        }

        /// <summary>
        /// Asks the server's login; an expired but known account is authenticated with its
        /// subscription expired. No answer leaves NoAuthDone.
        /// </summary>
        void ServerLogin(string password)
        {
            JObject answer;
            try
            {
                answer = JObject.Parse(UserServerUtil.Post("updater/api/login", new NameValueCollection { { "username", _identity.Name }, { "password", password } }));
            }
            catch (WebException)
            {
                return;
            }
            _identity.AuthResult = (UserIdentity.ResultType)Enum.Parse(typeof(UserIdentity.ResultType), (string)answer["result"]);
            _identity.AuthMessage = (string)answer["message"];
            _identity.AuthUrl = (string)answer["url"];
            _identity.AuthUrlText = (string)answer["url_text"];
            DateTime end;
            if (DateTime.TryParseExact((string)answer["end_date"], Storage.TrialDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out end))
            {
                _identity.SubscriptionEndDate = end;
            }
            bool success = _identity.AuthResult == UserIdentity.ResultType.Success;
            _identity.IsAuthenticated = success || _identity.AuthResult == UserIdentity.ResultType.FailAccountExpired;
            _identity.IsSubscriptionExpired = !success;
            _identity.LicenseStatus = success ? LicenseStatus.Licensed : _identity.IsAuthenticated ? LicenseStatus.Expired : LicenseStatus.None;
        }
    }

    public class UserServerUtil
    {
        /// <summary>
        /// Tells the server about the signed-in user when it is on the trial.
        /// </summary>
        public void SendTrialUserAtServer()
        {
            UserIdentity identity = Utils.GetLoggedUserIdentity();
            if (identity != null && identity.Login == UserIdentity.LoginType.Trial)
            {
                Post("updater/api/trial", new NameValueCollection { { "username", identity.Name } });
            }
        }

        /// <summary>
        /// Posts the form, with this machine's id, to the path under the server and answers the
        /// reply's text.
        /// </summary>
        internal static string Post(string path, NameValueCollection form)
        {
            form.Add("pk", HardwareID.GetID());
            using (WebClient webClient = new WebClient())
            {
                return Encoding.UTF8.GetString(webClient.UploadValues(Utils.ServerPath + path, form));
            }
        }
    }
}
