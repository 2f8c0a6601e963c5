/*
 * Checks the JWT that the token manager builds from a Staff row. Issuer and audience are set
 * through configuration on a derived web host, so every claim can be compared with a known value.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using Briletro.Data.Models;
using Briletro.Repo.HelperModels.TokenHelper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;

namespace Briletro.Tests;

public class TokenManagerTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public TokenManagerTests(AppFixture app) => this.app = app;

    [Fact]
    public void CreateJWTToken_carries_role_full_name_email_issuer_and_audience()
    {
        using var scope = app.WithWebHostBuilder(b => b.UseSetting("Jwt:Issuer", "iss").UseSetting("Jwt:Audience", "aud")).Services.CreateScope();
        var tokens = scope.ServiceProvider.GetRequiredService<ITokenManager>();
        // Parses the token without validating it. The two calls differ only in the middle name,
        // which isolates how the name claim is joined.
        JwtSecurityToken Read(string middle) => new JwtSecurityTokenHandler().ReadJwtToken(tokens.CreateJWTToken(
            new Staff { Type = "client", FirstName = "Ann", MiddleName = middle, LastName = "Lee", User = "ann@x.example" }));

        var token = Read("Marie");
        Assert.Equal(("iss", "aud"), (token.Issuer, Assert.Single(token.Audiences)));
        Assert.Equal(new[] { "client", "Ann Marie Lee", "ann@x.example" },
            new[] { ClaimTypes.Role, ClaimTypes.Name, ClaimTypes.Email }.Select(t => token.Claims.Single(c => c.Type == t).Value));
        // A null middle name gives "Ann Lee" with a single space and no gap.
        Assert.Equal("Ann Lee", Read(null).Claims.Single(c => c.Type == ClaimTypes.Name).Value);
    }
}
