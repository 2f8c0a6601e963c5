namespace Briletro.Repo.WebRepositories
{
    public partial class WebRepository : IWebRepository
    {
    }
}
