/*
 * Declares mail sending in a synchronous and an awaitable form, each returning a string.
 */
namespace Briletro.Repo.HelperModels.EmailHelper
{
    public interface IMailRepository
    {
        string SendEmail(Email objModel);
        Task<string> Execute(Email objModel);
    }
}
