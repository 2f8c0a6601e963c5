/*
 * Plain data shapes for applications. A response wraps a list of Application records, and each
 * record can carry command-line install details and lists of identifiers for its associated
 * delivery groups and application groups. Two request shapes follow: one names a group, an
 * application list and a user, and the other describes an entry with enabled flags and prioritized
 * delivery groups.
 */
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels.CitrixModels
{
    public class Application
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string PublishedName { get; set; }
        public string Description { get; set; }
        public int Uid { get; set; }
        public string IconId { get; set; }
        public InstalledAppProperties InstalledAppProperties { get; set; }
        /// <summary>
        /// Plain identifier strings; nothing here checks that they match any existing delivery
        /// group.
        /// </summary>
        public List<string> AssociatedDeliveryGroupUuids { get; set; }
        public List<string> AssociatedApplicationGroupUuids { get; set; }
    }

    public class InstalledAppProperties
    {
        public string CommandLineExecutable { get; set; }
        public string CommandLineArguments { get; set; }
        public string WorkingDirectory { get; set; }
    }

    public class ApplicationResponse
    {
        /// <summary>
        /// No initializer is given, so this list stays null unless assigned, and readers must check
        /// before enumerating it.
        /// </summary>
        public List<Application> Items { get; set; }
    }

    public class UpdateApplicationRequest
    {
        public string ApplicationGroupName { get; set; }
        public List<string> ApplicationList { get; set; }
        public string UserName { get; set; }
    }

    public class ApplicationRequst
    {

        public string Name { get; set; }

        public string Description { get; set; }

        public bool Enabled { get; set; }

        public bool SessionSharingEnabled { get; set; }

        public bool IncludedUserFilterEnabled { get; set; }

        public List<DeliveryGroup> DeliveryGroups { get; set; }

    }
    public class DeliveryGroup
    {
        public string Item { get; set; }
        /// <summary>
        /// Priority pairs with Item for each delivery group entry; it defaults to zero and no range
        /// or ordering is enforced here.
        /// </summary>
        public int Priority { get; set; }
    }
}
