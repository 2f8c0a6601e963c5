/*
 * Issues HMAC-SHA256 signed JWTs using the key, issuer and audience from the Jwt configuration
 * section. CreateJWTToken carries a staff member's role, full name and email as claims and lasts
 * one month, while CreateToken carries no claims and lasts one day.
 */
using Briletro.Data.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;

namespace Briletro.Repo.HelperModels.TokenHelper
{
    public class TokenManager : ITokenManager
    {
        private IConfiguration configure;
        public TokenManager(IConfiguration configuration)
        {
            configure = configuration;
        }
        public string CreateJWTToken(Staff ObjModel)
        {
            // The middle name adds its own trailing space only when present, so "Ana", null,
            // "Ruiz" gives "Ana Ruiz" and adding "B" gives "Ana B Ruiz".
            string fullName = ObjModel.FirstName + " " + (ObjModel.MiddleName == null ? "" : ObjModel.MiddleName + " ") + ObjModel.LastName;
            var tokenHandler = new JwtSecurityTokenHandler();
            // The key bytes are the UTF-8 encoding of the configured string, shared by both
            // methods, so tokens from either verify against the same key.
            var key = Encoding.UTF8.GetBytes(configure["Jwt:Key"]);
            var claimsArray = new Claim[]{
                                         new Claim(ClaimTypes.Role, ObjModel.Type),
                                         new Claim(ClaimTypes.Name, fullName),
                                         new Claim(ClaimTypes.Email, ObjModel.User)
                                        };

            var signIn = new SigningCredentials(new SymmetricSecurityKey(key), SecurityAlgorithms.HmacSha256);

            var token = new JwtSecurityToken(
                issuer: configure["Jwt:Issuer"],
                audience: configure["Jwt:Audience"],
                claims: claimsArray,
                notBefore: DateTime.UtcNow,
                expires: DateTime.Now.AddMonths(1),
                signingCredentials: signIn
                );

            // Serializes the token to the compact header.payload.signature string.
            return tokenHandler.WriteToken(token);
        }

        public string CreateToken()
        {
            var tokenHandler = new JwtSecurityTokenHandler();
            var signIn = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(configure["Jwt:Key"])), SecurityAlgorithms.HmacSha256);

            var token = new JwtSecurityToken(
                issuer: configure["Jwt:Issuer"],
                audience: configure["Jwt:Audience"],
                claims: null,
                notBefore: DateTime.UtcNow,
                expires: DateTime.Now.AddDays(1),
                signingCredentials: signIn
                );

            return tokenHandler.WriteToken(token);
        }
    }
}
