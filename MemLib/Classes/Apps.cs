using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using MemLib.DAL;

namespace MemLib.Classes
{
    public class Apps
    {
        /// <summary>
        /// Retrieves all applications from the database
        /// </summary>
        /// <returns>A List of all applications in the database</returns>
        public static List<aspnet_Application> GetAllApps()
        {
            // Each method opens and disposes its own context, so the returned entities are
            // detached and later changes to them are not saved by this class.
            using (CurrentContext db = new CurrentContext())
                return db.aspnet_Applications.ToList();
        }

        /// <summary>
        /// Gets an application record by its application ID
        /// </summary>
        /// <returns>The application record if it exists, otherwise null</returns>
        public static aspnet_Application GetApp(Guid applicationId)
        {
            using (CurrentContext db = new CurrentContext())
                return db.aspnet_Applications.SingleOrDefault(d => d.ApplicationId == applicationId);
        }

        /// <summary>
        /// Gets an application record by its application name
        /// </summary>
        /// <returns>The application record if it exists, otherwise null</returns>
        public static aspnet_Application GetApp(String applicationName)
        {
            using (CurrentContext db = new CurrentContext())
                return (from d in db.aspnet_Applications where d.ApplicationName == applicationName select d).SingleOrDefault();
        }

        /// <summary>
        /// Checks if an app exists in the system based on its application ID
        /// </summary>
        /// <returns>True if the application exists, otherwise False</returns>
        public static Boolean AppExists(Guid applicationId)
        {
            using (CurrentContext db = new CurrentContext())
                return (from d in db.aspnet_Applications where d.ApplicationId == applicationId select d).Count() > 0;
        }

        /// <summary>
        /// Checks if an app exists in the system based on its application name
        /// </summary>
        /// <returns>True if the application exists, otherwise False</returns>
        public static Boolean AppExists(String applicationName)
        {
            using (CurrentContext db = new CurrentContext())
                return (from d in db.aspnet_Applications where d.ApplicationName == applicationName select d).Count() > 0;
        }

        /// <summary>
        /// Method to create a new app in the system. 
        /// </summary>
        /// <remarks>
        /// Exception will occur if there is no unique constraint followed on the applicationName, since both application ID and application name are unique keys on the
        /// application table. So it is not reccomended to run make multiple calls to this method without checking if the app already exists since it will result in either
        /// pseudo-overwrites if the applicationName and the id are different or an exception being thrown otherwise.
        /// </remarks>
        /// <returns>The generated ID for the application</returns>
        public static Guid CreateApp(String applicationName, String description, Boolean canExecCode)
        {
            using (CurrentContext db = new CurrentContext())
            {
                aspnet_Application application = new aspnet_Application();

                // The id is generated here and never read from the database, so the value returned
                // below is known before SubmitChanges runs.
                application.ApplicationId = Guid.NewGuid();
                application.ApplicationName = applicationName;
                // LoweredApplicationName is filled from ToLower, which uses the current culture,
                // so the same name can lower differently on servers with different culture
                // settings.
                application.LoweredApplicationName = applicationName.ToLower();
                application.Description = description;
                application.CanExecCode = canExecCode;

                db.aspnet_Applications.InsertOnSubmit(application);
                // If SubmitChanges throws, for example on a duplicate name, nothing is returned
                // and the insert is not kept.
                db.SubmitChanges();
                return application.ApplicationId;
            }
        }

        /// <summary>
        /// Method to update an existing application record in the database. If the record is not found the method will return false.
        /// </summary>
        /// <returns>True if record is found and updates, othwerise False</returns>
        public static Boolean UpdateApp(String applicationName, String newApplicationName, String description, Boolean canExecCode)
        {
            using (CurrentContext db = new CurrentContext())
            {
                // The lookup compares ApplicationName exactly rather than LoweredApplicationName,
                // so whether a differently cased name matches depends on the database collation.
                // SingleOrDefault throws if more than one row matches.
                aspnet_Application application = db.aspnet_Applications.SingleOrDefault(d => d.ApplicationName == applicationName);

                if (application != null)
                {
                    // ApplicationName and LoweredApplicationName are set together so the lowered
                    // copy always matches the new name.
                    application.ApplicationName = newApplicationName;
                    application.LoweredApplicationName = newApplicationName.ToLower();
                    application.Description = description;
                    application.CanExecCode = canExecCode;
                    db.SubmitChanges();
                    return true;
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Method to delete an existing application from the database by the applicationId
        /// </summary>
        /// <remarks>
        /// Note: Any relations to the application must be deleted before this call will work.
        /// </remarks>
        /// <returns>The number of rows that were deleted, in this case 1 if the app is found, otherwise presumably 0</returns>
        public static Int32 DeleteApp(Guid applicationId)
        {
            using (CurrentContext db = new CurrentContext())
                return db.Delete<aspnet_Application>(db.aspnet_Applications.Where(d => d.ApplicationId == applicationId));            
        }

        /// <summary>
        /// Method to delete an existing application from the database by the application name
        /// </summary>
        /// <remarks>
        /// Note: Any relations to the application must be deleted before this call will work.
        /// </remarks>
        /// <returns>The number of rows that were deleted, in this case 1 if the app is found, otherwise presumably 0</returns>
        public static Int32 DeleteApp(String applicationName)
        {
            using (CurrentContext db = new CurrentContext())
                return db.Delete<aspnet_Application>(db.aspnet_Applications.Where(d => d.ApplicationName == applicationName));
        }
    }
}
