/*
 * Declares token creation; LoginStaff calls CreateJWTToken with the staff row it matched.
 */
using Briletro.Data.Models;

namespace Briletro.Repo.HelperModels.TokenHelper
{
    public interface ITokenManager
    {
        string CreateJWTToken(Staff ObjModel);
        string CreateToken();
    }
}
