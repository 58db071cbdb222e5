namespace ObvoRia.SiteSvc
{
    using System;
    using ObvoRia.Comm;
    using RalmeLia.Old;

    /// <summary>
    /// Logs a user in from the account hash a SetLogin gave before (LoginResult.PasswordHash), in
    /// place of the password: the hash becomes the user's stored value, and the next session-bound
    /// command logs in with it. Nothing is sent.
    /// </summary>
    internal class SetSavedLoginAction
    {
        public static void Execute(Client cc, TrackingObject to)
        {
            ClientResult r;
            if (string.IsNullOrEmpty(to.UserName) || string.IsNullOrEmpty(to.Password))
            {
                r = new ClientResult(ResultCode.NoCredentials);
            }
            else
            {
                try
                {
                    cc.Site.Controller.AddSessionStoredValue(to.UserName, Convert.FromBase64String(to.Password));
                    r = new ClientResult(ResultCode.Success);
                }
                catch (Exception)
                {
                    r = new ClientResult(ResultCode.RuntimeException);
                }
            }

            CourierService service = cc.Service as CourierService;
            if (to.IsAsync && service != null)
            {
                TrackingObject.SetEventResult(to, r, false);
                System.Threading.ThreadPool.QueueUserWorkItem(service.SetSavedLoginCallBack(to, r));
            }
            else
            {
                TrackingObject.SetEventResult(to.UserState, r, true);
            }
        }
    }
}
