// Stand-in for the host SDK's helpers that the plug-in calls.

namespace Ascon.Pilot.SDK.Controls3.Tools
{
    public static class OrganizationUtils
    {
        /// <summary>
        /// The display name of the person on the unit, else the unit's title.
        /// </summary>
        public static string GetTitle(IOrganisationUnit unit, IPerson person)
            => !string.IsNullOrEmpty(person?.DisplayName) ? person.DisplayName : unit?.Title;
    }

    public static class AttributeExtensions
    {
        /// <summary>
        /// The attribute's configuration text.
        /// </summary>
        public static string Configuration2(this IAttribute attribute) => attribute.Configuration;
    }
}
