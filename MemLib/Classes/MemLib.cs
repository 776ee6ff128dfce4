/*
 * Checks a login against either the ASP.NET membership provider or an AD logon helper, and reads
 * or removes users of the current membership application through a data context. Lookups find the
 * application row by Membership.ApplicationName, then call aspnet_GetUsers with its id and filter
 * the results in memory. Overloads without a context open and dispose their own, while those given
 * a context leave its lifetime to the caller.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Web;
using System.Web.Configuration;
using System.Web.Mail;
using System.Web.Profile;
using System.Web.Security;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace MemLib.Classes
{
  public class Security
  {
    //Valida se o usuario tem permissão para efetuar login
    public static bool ValidateUser(string username, string password, bool isADUser)
    {
      bool result = false;

      // The isADUser flag alone picks the store, so a non-AD user is checked only by the
      // membership provider.
      if (!isADUser)
      {
        result = Membership.ValidateUser(username, password);
      }
      else
      {
        result = Utility.MembershipUtility.LogonADUser(username, password);    
      }
     
      return result;
    }
  }
}

namespace MemLib.Classes.Views
{
  public class MemApplication
  {
    public static DAL.aspnet_Application Current
    {
      get
      {
        using (DAL.CurrentContext context = new DAL.CurrentContext())
        {
          return Get(context);
        }
      }
    }

    public static DAL.aspnet_Application Get(DAL.CurrentContext context)
    {
      // SingleOrDefault returns null when no row has the configured name and throws if several do.
      // Callers read ApplicationId straight away, so a missing application fails there.
      return context.aspnet_Applications.SingleOrDefault(d => d.ApplicationName == Membership.ApplicationName);
    }
    
    public static List<DAL.aspnet_Application> GetAll()
    {      
      using (DAL.CurrentContext context = new DAL.CurrentContext())
      {
        // ToList runs the query before the context is disposed, so the returned list is still
        // usable.
        return context.aspnet_Applications.ToList();
      }
    }

    public static List<DAL.aspnet_GetUsersResult> Users()
    {
      using (DAL.CurrentContext context = new DAL.CurrentContext())
      {
        return context.aspnet_GetUsers(Get(context).ApplicationId).ToList();
      }
    }
    public static List<DAL.aspnet_GetUsersResult> Users(DAL.CurrentContext context)
    {      
      return context.aspnet_GetUsers(Get(context).ApplicationId).ToList();
    }
    
    public static DAL.aspnet_GetUsersResult GetUser(Guid userId)
    {
      using (DAL.CurrentContext context = new DAL.CurrentContext())
      {
        return GetUser(context, userId);
      }
    }
    
    public static DAL.aspnet_GetUsersResult GetUser(DAL.CurrentContext context, Guid userId)
    {      
      // Every user of the application is fetched and then filtered here, giving null when none has
      // this id.
      return context.aspnet_GetUsers(Get(context).ApplicationId).SingleOrDefault(d => d.UserId == userId);
    }

    public static DAL.aspnet_GetUsersResult GetUser(string userName)
    {
      using (DAL.CurrentContext context = new DAL.CurrentContext())
      {
        return GetUser(context, userName);
      }
    }

    public static DAL.aspnet_GetUsersResult GetUser(DAL.CurrentContext context, string userName)
    {      
      return context.aspnet_GetUsers(Get(context).ApplicationId).SingleOrDefault(d => d.UserName == userName);
    }
    

    public static void DeleteUser(string userName)
    {
      // The user's group and rule entries are removed first, then the membership record, then the
      // profile.
      Groups.DeleteUserGroups(userName);
      Rules.DeleteUserRules(userName);
      Membership.DeleteUser(userName);
      ProfileManager.DeleteProfile(userName);
    }

  }
}
