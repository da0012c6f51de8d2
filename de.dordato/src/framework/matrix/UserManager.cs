using System;
using System.Data;
using System.ComponentModel;
using System.Data.OleDb;
using System.Windows.Forms;

using de.dordato.util;
using de.dordato.winforms;

namespace de.dordato.framework.matrix
{
  /// <summary>
  /// Logs users on and off and handles auto logoff and inactivity. Per-user settings are kept in
  /// PmDataViewForSetup under keys shaped like "User[name].Field".
  /// </summary>
  public class UserManager
  {
    string[] saUserAccesslevelItems;
    DateTime dateTimeLogOn = DateTime.Now;

    string _CurrentUser    = "";
    string _PreviousUser    = "";
    string sSelectedUser    = "";

    //********************************************************************************
    public UserManager()
    {
    }

    //********************************************************************************
    public bool UserLogOn(string sUserName, string sPasswordEntered)
    {
      // Snapshot for the finally block, which raises CurrentUserChanged on every exit path,
      // including exceptions, whenever the user actually changed.
      string sPreviousUser = _CurrentUser;

      try
      {
        // Any name not in AllUser is rejected before any password is tried, and that includes the
        // daily-password branch.
        if(!Utils.StringArrayContains(AllUser, sUserName))
        {
          return false;
        }

        string sUserPwd = MF.Services.PmDataViewForSetup.GetValue("User[" + sUserName + "].Password", 0);
        // Passwords are compared in encrypted form against the stored value.
        string sPwdEntered = MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPasswordEntered);
        IsoDate today = new IsoDate();
        // Unlike the stored password, this value is compared at the "today" branch with the text
        // exactly as typed.
        string sTodaysPwdTempUser = MF.Services.PmDataViewForSetup.PmConversion.Encrypt(MF.Services.FormMain.ApplicationShortName+today.getIsoDate());

        // Exception for POS Service: stored password only
        if(MF.Services.FormMain.ApplicationShortName == "POS3000" && sUserName == "service")
        {
          // For this application and this name only the stored password is tried; every other
          // branch is skipped.
          if(sPwdEntered == sUserPwd)
          {
            CurrentUser = sUserName;
            UserReTriggerLogOnTime();
            return true;
          }
          else
          {
            return false;
          }
        }

        // The user "today" can never log in with its stored password, only through the daily value
        // below.
        if (sUserPwd == sPwdEntered && sUserName != "today")
        {
          CurrentUser = sUserName;
          UserReTriggerLogOnTime();
          return true;
        }
        else if(sUserName == "today" && sPasswordEntered == sTodaysPwdTempUser)
        {
          CurrentUser = sUserName;
          UserReTriggerLogOnTime();
          return true;
        }
        else 
        {
          if(sUserName == "NewCustomer")
          {
            if(sPasswordEntered == "Ionlywannaactivatemycopy")
            {
              CurrentUser = sUserName;
              UserReTriggerLogOnTime();
              return true;
            }
          }
          else
          {
            // Levels 1 to 11 are tried in order, and the first match logs in as "today" with that
            // access level. The "today" entry is created or overwritten, and its stored password
            // becomes the encrypted form of the derived value.
            for(int n=1; n <= 11; n++)
            {
              string sPasswordToCheck = CreateTodaysPassword(n, MF.Services.FormMain.ApplicationShortName, MF.Services.PmDataViewForSetup.GetValue("System.LicenceId", 0));
              if(sPasswordEntered == sPasswordToCheck)
              {
                CurrentUser = "today";
                MF.Services.PmDataViewForSetup.CreateSelectorValue("User", _CurrentUser);
                MF.Services.PmDataViewForSetup.SetValue("User[" + _CurrentUser + "].FullName", 0, "Today's Temporary User");
                MF.Services.PmDataViewForSetup.SetIntValue("User[" + _CurrentUser + "].AccessLevel", 0, n);
                MF.Services.PmDataViewForSetup.SetValue("User[" + _CurrentUser + "].Password", 0, MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPasswordToCheck));
                UserReTriggerLogOnTime();
                return true;
              }
            }
          }
        }

        return false;
      }
      finally
      {
        if(sPreviousUser != _CurrentUser)
        {
          OnCurrentUserChanged(EventArgs.Empty);
        }
      }
    }

    //********************************************************************************
    private string CreateTodaysPassword(int nLevel, string sApplicationShortName, string sLicenceId)
    {
      // The result changes daily because the ISO date is part of the input. Levels below 11 use
      // level + short name + date; level 11 joins level, short name, date and licence id with "/".
      IsoDate today = new IsoDate();

      if(nLevel < 11)
      {
        string sPasswordToCheck = nLevel.ToString() + sApplicationShortName + today.getIsoDate();
        return MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPasswordToCheck);
      }
      else
      {
        string sPasswordToCheck = nLevel.ToString() + "/" + sApplicationShortName + "/" + today.getIsoDate() + "/" + sLicenceId;

        string sTempPw = MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPasswordToCheck);
        // Min keeps Substring in range when the encrypted text is shorter than 16 characters.
        return sTempPw.Substring(0, Math.Min(sTempPw.Length, 16));
      }
    }

    //********************************************************************************
    public bool ForceUserLogOn(string sUserName)
    {
      // No password check. It only needs the name to be in AllUser and gives the same change
      // notification as UserLogOn.
      string sPreviousUser = _CurrentUser;

      try
      {
        if(!Utils.StringArrayContains(AllUser, sUserName))
        {
          return false;
        }

        CurrentUser = sUserName;
        UserReTriggerLogOnTime();
        return true;
      }
      finally
      {
        if(sPreviousUser != _CurrentUser)
        {
          OnCurrentUserChanged(EventArgs.Empty);
        }
      }
    }

    //********************************************************************************
    public void UserLogOff()
    {
      // Nothing happens when no one is logged on. An open touch input first receives Escape.
      if(_CurrentUser != "")
      {
        if(MF.Services.NavigationController.IsTouchInputActive())
        {
          MF.Services.NavigationController.TouchInput.ProcessKeyPress(new KeyPressEventArgs((char)Keys.Escape));
        }
        CurrentUser = "";
        MF.Services.PmDataViewForSetup.CreateSelectorValue("User", _CurrentUser);
        OnCurrentUserChanged(EventArgs.Empty);
      }
    }

    //********************************************************************************
    public string CurrentUser
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return _CurrentUser;
      }

      private set
      {
        // Records the previous user even when the value is unchanged.
        _PreviousUser = _CurrentUser;
        _CurrentUser = value;
      }
    }

    //********************************************************************************
    public string PreviousUser
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return _PreviousUser;
      }
    }

    //********************************************************************************
    public string SelectedUser
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return sSelectedUser;
      }

      set
      {
        sSelectedUser = value;
      }
    }

    //********************************************************************************
    public event EventHandler CurrentUserChanged;

    private void OnCurrentUserChanged(EventArgs e)
    {
      // With a FormMain, handlers run on its thread, and Invoke blocks until they finish. Without
      // one they run on the caller's thread. MF.Services is notified in every case, even with no
      // subscribers.
      if (CurrentUserChanged != null)
      {
        if (MF.Services.FormMain == null)
        {
          CurrentUserChanged(this, e);
        }
        else
        {
          if (MF.Services.FormMain.InvokeRequired)
          {
            MF.Services.FormMain.Invoke(new EventHandler(this.OnCurrentUserChangedSynced), this, e);
          }
          else
          {
            CurrentUserChanged(this, e);
          }
        }
      }
      MF.Services.OnCurrentUserChanged(e);
    }

    private void OnCurrentUserChangedSynced(object sender, EventArgs e)
    {
      CurrentUserChanged(this, e);
    }

    //********************************************************************************
    public event StringEventHandler UserCreated;
    protected void OnUserCreated(object sender, StringEventArgs e)
    {
      WinFormUtils.FireEventSynchronized((Delegate)UserCreated, sender, e);
    }

    //********************************************************************************
    public event StringEventHandler UserDeleted;
    protected void OnUserDeleted(object sender, StringEventArgs e)
    {
      WinFormUtils.FireEventSynchronized((Delegate)UserDeleted, sender, e);
    }

    //********************************************************************************
    public event CancelEventHandler AutoLoggingOff;
    protected virtual void OnAutoLoggingOff(object sender, CancelEventArgs e)
    {
      WinFormUtils.FireEventSynchronized((Delegate)AutoLoggingOff, sender, e);
    }
    /// <summary>
    /// False as soon as any handler sets Cancel.
    /// </summary>
    protected bool CanAutoLogOff()
    {
      CancelEventArgs cea = new CancelEventArgs();
      OnAutoLoggingOff(this, cea);
      return !cea.Cancel;
    }

    //********************************************************************************
    public void UserReTriggerLogOnTime()
    {
      dateTimeLogOn = DateTime.Now;
      OnAnyActivityOccurred();
    }

    //********************************************************************************
    public void UserTriggerAutoLogOffTime()
    {
      string sUser = _CurrentUser;
      if(sUser != "")
      {
        // The value is in minutes and 0 or less disables auto logoff. A cancelled logoff restarts
        // the full period. ActivityOccurred does not reset the logon time; only
        // UserReTriggerLogOnTime does.
        int nAutoLogOffTime = MF.Services.PmDataViewForSetup.GetIntValue("User[" + sUser + "].AutoLogOffTime", 0);

        if(nAutoLogOffTime > 0)
        {
          TimeSpan tsDifference = DateTime.Now.Subtract(dateTimeLogOn);

          if(tsDifference.TotalMinutes >= nAutoLogOffTime)
          {
            if(CanAutoLogOff())
            {
              UserLogOff();
            }
            else
            {
              dateTimeLogOn = DateTime.Now;
            }
          }
        }
      }
    }

    //********************************************************************************
    public TimeSpan GetTimeOfInactivity()
    {
      return DateTime.Now - dateTimeLogOn;
    }

    //********************************************************************************
    public event EventHandler ActivitiesTimedOut;
    public event EventHandler AnyActivityOccurred;

    protected void OnAnyActivityOccurred()
    {
      WinFormUtils.FireEventSynchronized((Delegate)AnyActivityOccurred, this, EventArgs.Empty);
      // Created once. Later changes to the InactivityTimeOut setting are not picked up, and
      // int.Parse throws on a non-numeric value. Every activity triggers it again.
      if(delayedCallbackActivitiesTimedOut == null)
      {
        delayedCallbackActivitiesTimedOut = new DelayedCallback();
        delayedCallbackActivitiesTimedOut.Delay = int.Parse(MF.Services.GetConfigAttribute("MemoryManagement/InactivityTimeOut", "25000"));
        delayedCallbackActivitiesTimedOut.Elapsed += new EventHandler(delayedCallbackActivitiesTimedOut_Elapsed);
      }
      delayedCallbackActivitiesTimedOut.Trigger();
    }

    void delayedCallbackActivitiesTimedOut_Elapsed(object sender, EventArgs e)
    {
      WinFormUtils.FireEventSynchronized((Delegate)ActivitiesTimedOut, this, EventArgs.Empty);
      // Any value other than exactly "false", including "False", enables the collection.
      if(MF.Services.GetConfigAttribute("MemoryManagement/CallGCCollectOnInactivity", "false") != "false")
      {
        GC.Collect();
      }
      MF.Services.OnActivitiesTimedOut();
    }

    DelayedCallback delayedCallbackActivitiesTimedOut = null;

    //********************************************************************************
    public void ActivityOccurred()
    {
      OnAnyActivityOccurred();
    }

    //********************************************************************************
    public void CreateUser(string sNewUser)
    {
      MF.Services.PmDataViewForSetup.CreateSelectorValue("User", sNewUser);
      OnUserCreated(this, new StringEventArgs(sNewUser));
    }

    //********************************************************************************
    public void DeleteUser(string sUserToDelete)
    {
      // The SelectedUser entry is switched to admin first. Every name equal to the argument
      // ignoring case is then deleted.
      if(sUserToDelete == "admin")
      {
        throw new ArgumentException("Attempt to delete protected user 'admin'", "sUserToDelete");
      }

      MF.Services.PmDataViewForSetup.SetValue("SelectedUser", 0, "admin");
      // The names are read once, before the loop starts deleting.
      string[] sItemsToDelete = AllUser;
      foreach(string s in sItemsToDelete)
      {
        if(s.ToLower().Equals(sUserToDelete.ToLower()))
        {
          MF.Services.PmDataViewForSetup.DeleteSelectorValue("User", s);
        }
      }
      OnUserDeleted(this, new StringEventArgs(sUserToDelete));
    }

    //********************************************************************************
    public void SaveSettings()
    {
      if(MF.Services.PmDataViewForSetup.IsDirty("User"))
      {
        MF.Services.PmDataViewForSetup.Save("User");
      }
    }

    //********************************************************************************
    public string[] AllUser
    {
      get
      {
        return MF.Services.PmDataViewForSetup.GetSelectorValues("User");
      }
    }

    //********************************************************************************
    public bool UserExists(string sUser)
    {
      // An empty name always counts as existing.
      if(sUser == "")
      {
        return true;
      }
      string[] sUsers = MF.Services.PmDataViewForSetup.GetSelectorValues("User");
      return Utils.StringArrayContains(sUsers, sUser);
    }

    //********************************************************************************
    public string[] UserAccessleveItems
    {
      get
      {
        return saUserAccesslevelItems;
      }
      set
      {
        // Compares references only; an equal but different array is still assigned.
        if(saUserAccesslevelItems != value)
        {
          saUserAccesslevelItems = value;
        }
      }
    }

    //********************************************************************************
    public int CurrentUserAccessLevel
    {
      get
      {
        return GetAccessLevel(_CurrentUser);
      }
    }

    //********************************************************************************
    public int GetAccessLevel(string sUser)
    {
      return MF.Services.PmDataViewForSetup.GetIntValue("User[" + sUser + "].AccessLevel", 0);
    }

    //********************************************************************************
    public void SetAccessLevel(string sUser, int nAccessLevel)
    {
      MF.Services.PmDataViewForSetup.SetIntValue("User[" + sUser + "].AccessLevel", 0, nAccessLevel);
    }
    
    //********************************************************************************
    public string CurrentUserDisplayName
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        string sResult = "";
        
        string sUser = CurrentUser;
        string sFullName = CurrentUserFullName;
        
        if(sUser.Equals(""))
        {
          sResult = MF.Services.TranslateServiceGeneral.Translate("Kein Benutzer");
        }
        else
        {
          // Shows "Full Name (user)", or just the user name when no full name is stored.
          sResult = sFullName.Equals("") ? sUser : sFullName + " (" + sUser + ")";
        }
        return sResult;
      }
    }

    //********************************************************************************
    public string CurrentUserFullName
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return GetFullName(_CurrentUser);
      }
    }

    //********************************************************************************
    public string GetFullName(string sUser)
    {
      return MF.Services.PmDataViewForSetup.GetValue("User[" + sUser + "].FullName", 0);
    }

    //********************************************************************************
    public void SetFullName(string sUser, string sFullName)
    {
      MF.Services.PmDataViewForSetup.SetValue("User[" + sUser + "].FullName", 0, sFullName);
    }

    //********************************************************************************
    public string[] CurrentUserPreferredLocale
    {
      [System.Diagnostics.DebuggerStepThrough]
      get
      {
        return GetPreferredLocale(_CurrentUser);
      }
    }

    //********************************************************************************
    public string[] GetPreferredLocale(string sUser)
    {
      string[] sa = new string[2];
      // The locale is stored as two values, at index 0 and index 1.
      sa[0] = MF.Services.PmDataViewForSetup.GetValue("User[" + sUser + "].PreferredLocale", 0);
      sa[1] = MF.Services.PmDataViewForSetup.GetValue("User[" + sUser + "].PreferredLocale", 1);
      return sa;
    }

    //********************************************************************************
    public void SetPreferredLocale(string sUser, string[] saPreferredLocale)
    {
      // Writes one index per element. Stored entries beyond the array's length are left unchanged.
      for(int i=0; i<saPreferredLocale.Length; i++)
      {
        MF.Services.PmDataViewForSetup.SetValue("User[" + sUser + "].PreferredLocale", i, saPreferredLocale[i]);
      }
    }

    //********************************************************************************
    public bool GetSaveAutomaticallyOnExit(string sUser)
    {
      // Any positive stored value reads as true. The setter only ever writes 1 or 0.
      return MF.Services.PmDataViewForSetup.GetIntValue("User[" + sUser + "].SaveAutomaticallyOnExit", 0) > 0;
    }

    //********************************************************************************
    public void SetSaveAutomaticallyOnExit(string sUser, bool bSaveAutomaticallyOnExit)
    {
      MF.Services.PmDataViewForSetup.SetIntValue("User[" + sUser + "].SaveAutomaticallyOnExit", 0, bSaveAutomaticallyOnExit ? 1 : 0);
    }

    //********************************************************************************
    public int GetAutoLogOffTime(string sUser)
    {
      return MF.Services.PmDataViewForSetup.GetIntValue("User[" + sUser + "].AutoLogOffTime", 0);
    }

    //********************************************************************************
    public void SetAutoLogOffTime(string sUser, int nAutoLogOffTime)
    {
      MF.Services.PmDataViewForSetup.SetIntValue("User[" + sUser + "].AutoLogOffTime", 0, nAutoLogOffTime);
    }

    //********************************************************************************
    public bool RequestAccess(int nAccessLevel)
    {
      return MF.Services.PmDataViewForSetup.RequestAccess(nAccessLevel);
    }

    //********************************************************************************
    public string EncryptPassword(string sPassword)
    {
      return MF.Services.PmDataViewForSetup.PmConversion.Encrypt(sPassword);
    }

    //********************************************************************************
    public void SetEncryptedPassword(string sUser, string sEncryptedPassword)
    {
      MF.Services.PmDataViewForSetup.SetValue("User[" + sUser + "].Password", 0, sEncryptedPassword);
    }
  }
}
