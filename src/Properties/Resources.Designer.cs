namespace UpdaterTool.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Resources.resx, kept by hand.
    /// </summary>
    internal class Resources
    {
        static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("UpdaterTool.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string APPNEEDSUPDATE { get { return ResourceManager.GetString("APPNEEDSUPDATE", Culture); } }
        internal static string APP_NAME { get { return ResourceManager.GetString("APP_NAME", Culture); } }
        internal static string APP_UPDATED { get { return ResourceManager.GetString("APP_UPDATED", Culture); } }
        internal static string AUTH_TIMEOUT { get { return ResourceManager.GetString("AUTH_TIMEOUT", Culture); } }
        internal static string BTN_CANCEL { get { return ResourceManager.GetString("BTN_CANCEL", Culture); } }
        internal static string BTN_CANCEL_BUSY { get { return ResourceManager.GetString("BTN_CANCEL_BUSY", Culture); } }
        internal static string BTN_LOGIN { get { return ResourceManager.GetString("BTN_LOGIN", Culture); } }
        internal static string BTN_NO { get { return ResourceManager.GetString("BTN_NO", Culture); } }
        internal static string BTN_RENEW { get { return ResourceManager.GetString("BTN_RENEW", Culture); } }
        internal static string BTN_SAVE { get { return ResourceManager.GetString("BTN_SAVE", Culture); } }
        internal static string BTN_TRIAL { get { return ResourceManager.GetString("BTN_TRIAL", Culture); } }
        internal static string BTN_YES { get { return ResourceManager.GetString("BTN_YES", Culture); } }
        internal static string CANCELFORM_TITLE { get { return ResourceManager.GetString("CANCELFORM_TITLE", Culture); } }
        internal static string CANCEL_PENDING { get { return ResourceManager.GetString("CANCEL_PENDING", Culture); } }
        internal static string COL_NEWVERSION { get { return ResourceManager.GetString("COL_NEWVERSION", Culture); } }
        internal static string COL_OLDVERSION { get { return ResourceManager.GetString("COL_OLDVERSION", Culture); } }
        internal static string COL_PROGRAM { get { return ResourceManager.GetString("COL_PROGRAM", Culture); } }
        internal static string COL_STATUS { get { return ResourceManager.GetString("COL_STATUS", Culture); } }
        internal static string DOWNLOADEDFILE_RUN_ERROR { get { return ResourceManager.GetString("DOWNLOADEDFILE_RUN_ERROR", Culture); } }
        internal static string DOWNLOADEDFILE_RUN_MODIFIERSMISSING { get { return ResourceManager.GetString("DOWNLOADEDFILE_RUN_MODIFIERSMISSING", Culture); } }
        internal static string DOWNLOADED_UNKNOWN { get { return ResourceManager.GetString("DOWNLOADED_UNKNOWN", Culture); } }
        internal static string DOWNLOADFILE_ERROR_INSTALLERCORRUPT { get { return ResourceManager.GetString("DOWNLOADFILE_ERROR_INSTALLERCORRUPT", Culture); } }
        internal static string DOWNLOADFILE_ERROR_INVALIDPATH { get { return ResourceManager.GetString("DOWNLOADFILE_ERROR_INVALIDPATH", Culture); } }
        internal static string DOWNLOADFILE_SUCCESSFULINSTALL { get { return ResourceManager.GetString("DOWNLOADFILE_SUCCESSFULINSTALL", Culture); } }
        internal static string DOWNLOAD_COMPLETED { get { return ResourceManager.GetString("DOWNLOAD_COMPLETED", Culture); } }
        internal static string DOWNLOAD_IDLE { get { return ResourceManager.GetString("DOWNLOAD_IDLE", Culture); } }
        internal static string ERROR_USERINIT { get { return ResourceManager.GetString("ERROR_USERINIT", Culture); } }
        internal static string EXIT_CONFIRM { get { return ResourceManager.GetString("EXIT_CONFIRM", Culture); } }
        internal static string ICONSTATUS_ALLAPPSUPDATED { get { return ResourceManager.GetString("ICONSTATUS_ALLAPPSUPDATED", Culture); } }
        internal static string ICONSTATUS_NOINTERNETAVAILABLE { get { return ResourceManager.GetString("ICONSTATUS_NOINTERNETAVAILABLE", Culture); } }
        internal static string ICONSTATUS_UPDATESAVAILABLE { get { return ResourceManager.GetString("ICONSTATUS_UPDATESAVAILABLE", Culture); } }
        internal static string INSTALLABORTED_NOADMIN_NOUAC { get { return ResourceManager.GetString("INSTALLABORTED_NOADMIN_NOUAC", Culture); } }
        internal static string INSTALLATION_ALREADYLATESTPRESENT { get { return ResourceManager.GetString("INSTALLATION_ALREADYLATESTPRESENT", Culture); } }
        internal static string INSTALLER_REPORTAPPNAME { get { return ResourceManager.GetString("INSTALLER_REPORTAPPNAME", Culture); } }
        internal static string INSTALLER_REPORTDOWNLOADAPPNAME { get { return ResourceManager.GetString("INSTALLER_REPORTDOWNLOADAPPNAME", Culture); } }
        internal static string INSTALLER_SKIPRUNNINGAPP { get { return ResourceManager.GetString("INSTALLER_SKIPRUNNINGAPP", Culture); } }
        internal static string INSTALL_APPDIDNOTINSTALLPROPERLY { get { return ResourceManager.GetString("INSTALL_APPDIDNOTINSTALLPROPERLY", Culture); } }
        internal static string INSTALL_END_MSG { get { return ResourceManager.GetString("INSTALL_END_MSG", Culture); } }
        internal static string INSTALL_END_MSG_SOMEFAILED { get { return ResourceManager.GetString("INSTALL_END_MSG_SOMEFAILED", Culture); } }
        internal static string INSTALL_PROMPT_ADMINREQUIRED { get { return ResourceManager.GetString("INSTALL_PROMPT_ADMINREQUIRED", Culture); } }
        internal static string INSTALL_PROMPT_CANCELLED { get { return ResourceManager.GetString("INSTALL_PROMPT_CANCELLED", Culture); } }
        internal static string LASTCHECKEDFORUPDATE { get { return ResourceManager.GetString("LASTCHECKEDFORUPDATE", Culture); } }
        internal static string LOGGERACTIVITY_OPENEDLOG { get { return ResourceManager.GetString("LOGGERACTIVITY_OPENEDLOG", Culture); } }
        internal static string LOGIN_EMPTYFIELDS { get { return ResourceManager.GetString("LOGIN_EMPTYFIELDS", Culture); } }
        internal static string LOGIN_FAILED { get { return ResourceManager.GetString("LOGIN_FAILED", Culture); } }
        internal static string LOGIN_PASSWORD { get { return ResourceManager.GetString("LOGIN_PASSWORD", Culture); } }
        internal static string LOGIN_USERNAME { get { return ResourceManager.GetString("LOGIN_USERNAME", Culture); } }
        internal static string NO_INTERNET { get { return ResourceManager.GetString("NO_INTERNET", Culture); } }
        internal static string PRUNNINGAPP_NOTIFY { get { return ResourceManager.GetString("PRUNNINGAPP_NOTIFY", Culture); } }
        internal static string SOFTWARESELECTION_FORM_NAME { get { return ResourceManager.GetString("SOFTWARESELECTION_FORM_NAME", Culture); } }
        internal static string SOFTWARESELECTION_ITEM { get { return ResourceManager.GetString("SOFTWARESELECTION_ITEM", Culture); } }
        internal static string SUB_ENDDATE { get { return ResourceManager.GetString("SUB_ENDDATE", Culture); } }
        internal static string SUB_EXPIRED { get { return ResourceManager.GetString("SUB_EXPIRED", Culture); } }
        internal static string SUB_EXPIRED_ABORTUPDATE { get { return ResourceManager.GetString("SUB_EXPIRED_ABORTUPDATE", Culture); } }
        internal static string SUB_STATUS { get { return ResourceManager.GetString("SUB_STATUS", Culture); } }
        internal static string SUB_USER { get { return ResourceManager.GetString("SUB_USER", Culture); } }
        internal static string TRAYICON_EXPIREDMENU_PURCHASE { get { return ResourceManager.GetString("TRAYICON_EXPIREDMENU_PURCHASE", Culture); } }
        internal static string TRAYICON_MENU_APPSTATUS { get { return ResourceManager.GetString("TRAYICON_MENU_APPSTATUS", Culture); } }
        internal static string TRAYICON_MENU_CHECKUPDATES { get { return ResourceManager.GetString("TRAYICON_MENU_CHECKUPDATES", Culture); } }
        internal static string TRAYICON_MENU_EXIT { get { return ResourceManager.GetString("TRAYICON_MENU_EXIT", Culture); } }
        internal static string TRAYICON_MENU_LASTSCAN { get { return ResourceManager.GetString("TRAYICON_MENU_LASTSCAN", Culture); } }
        internal static string TRAYICON_MENU_SUBSTATUS { get { return ResourceManager.GetString("TRAYICON_MENU_SUBSTATUS", Culture); } }
        internal static string TRAYICON_MENU_VIEWLOG { get { return ResourceManager.GetString("TRAYICON_MENU_VIEWLOG", Culture); } }
        internal static string TRAYICON_MENU_VIEWPROGRESS { get { return ResourceManager.GetString("TRAYICON_MENU_VIEWPROGRESS", Culture); } }
        internal static string TRIAL_DAYSLEFT { get { return ResourceManager.GetString("TRIAL_DAYSLEFT", Culture); } }
        internal static string TRIAL_EXPIRED { get { return ResourceManager.GetString("TRIAL_EXPIRED", Culture); } }
        internal static string UPDATERESULT_TITLE { get { return ResourceManager.GetString("UPDATERESULT_TITLE", Culture); } }
        internal static string UPDATERESULT_UPDATED { get { return ResourceManager.GetString("UPDATERESULT_UPDATED", Culture); } }
        internal static string UPDATES_INIT { get { return ResourceManager.GetString("UPDATES_INIT", Culture); } }
        internal static string UPDATES_NONE { get { return ResourceManager.GetString("UPDATES_NONE", Culture); } }
        internal static string UPDATES_NONEACTIVE { get { return ResourceManager.GetString("UPDATES_NONEACTIVE", Culture); } }
        internal static string USERABORT { get { return ResourceManager.GetString("USERABORT", Culture); } }
        internal static byte[] ICON_default { get { return (byte[])ResourceManager.GetObject("ICON_default", Culture); } }
        internal static System.Drawing.Bitmap ICON_128x128 { get { return (System.Drawing.Bitmap)ResourceManager.GetObject("ICON_128x128", Culture); } }
    }
}
