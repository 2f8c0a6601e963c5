/*
 * Plain data shapes for sessions. A response wraps a list of SessionItem records, and each record
 * links a user, the applications in use and a machine. The machine in turn names its catalog and
 * zone.
 */
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels.CitrixModels
{
    public class SessionResponse
    {
        public List<SessionItem> Items { get; set; }
    }

    public class SessionItem
    {
        public string Id { get; set; }
        public int Uid { get; set; }
        public string SessionType { get; set; }
        /// <summary>
        /// This is kept apart from the nested User object, and nothing here relates the two values.
        /// </summary>
        public string UntrustedUserName { get; set; }
        public User User { get; set; }
        /// <summary>
        /// No initializer is given, so this stays null unless assigned, and readers must check
        /// before enumerating it.
        /// </summary>
        public List<ApplicationInUse> ApplicationsInUse { get; set; }
        public Machine Machine { get; set; }


    }

    public class User
    {
        public string DisplayName { get; set; }
        public string PrincipalName { get; set; }
        public string Sid { get; set; }
    }

    public class ApplicationInUse
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Machine
    {
        public string Name { get; set; }
        public MachineCatalog MachineCatalog { get; set; }
        public Zone Zone { get; set; }
    }

    public class MachineCatalog
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class Zone
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
