/*
 * Implements IIdentity for a user name and company id that are set only by the constructor.
 * AuthenticationType is always "Encore" and IsAuthenticated is always true, so every instance
 * counts as authenticated.
 */
using System.Security.Principal;

namespace Encore.DataContainers.Security
{
    /// <summary>
    /// The signed-in user: name and company.
    /// </summary>
    public class EncoreIdentity : IIdentity
    {
        public EncoreIdentity(string name, int companyId)
        {
            this.Name = name;
            this.CompanyId = companyId;
        }

        public string Name { get; private set; }
        public int CompanyId { get; private set; }
        public string AuthenticationType { get { return "Encore"; } }
        public bool IsAuthenticated { get { return true; } }
    }
}
