using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace Dotnet_Desktop.Classes
{
    /// <summary>
    /// Lets every user write to a folder: the built-in Users group gets modify rights on it,
    /// inherited by all that it holds.
    /// </summary>
    public static class UserPermissions
    {
        public static void AllowWriteAccess(string path)
        {
            DirectoryInfo folder = new DirectoryInfo(path);
            DirectorySecurity security = folder.GetAccessControl();
            security.AddAccessRule(new FileSystemAccessRule(
                new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null),
                FileSystemRights.Modify,
                InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                PropagationFlags.None,
                AccessControlType.Allow));
            folder.SetAccessControl(security);
        }
    }
}
