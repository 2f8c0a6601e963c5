/*
 * Plain data shapes: a response holds a list of application groups, each with a string Id, a
 * string Name and an integer Uid.
 */
using System.Collections.Generic;

namespace Briletro.Repo.ViewModels.CitrixModels
{
    public class ApplicationGroupResponse
    {
        public List<ApplicationGroups> Items { get; set; }
    }

    public class ApplicationGroups
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public int Uid { get; set; }
    }
}
