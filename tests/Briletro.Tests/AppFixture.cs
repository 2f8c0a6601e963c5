using Briletro.Data.Contexts;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace Briletro.Tests;

/// <summary>The program on a database of its own (one per test class), dropped at the end.</summary>
public class AppFixture : WebApplicationFactory<Program>
{
    private readonly string database = "briletro_test_" + Guid.NewGuid().ToString("N")[..12];

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:DefaultConnection",
            $"Server=127.0.0.1;Port=3306;Database={database};User=briletro;Password=briletro");
    }

    /// <summary>Runs a call in a fresh service scope, as one request of the program would.</summary>
    public async Task<TResult> With<T, TResult>(Func<T, Task<TResult>> call)
    {
        using var scope = Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<T>());
    }

    /// <summary>Adds rows (or reads) through a context of its own.</summary>
    public async Task Db(Func<DataContext, Task> work)
    {
        using var scope = Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<DataContext>();
        await work(db);
        await db.SaveChangesAsync();
    }

    public override async ValueTask DisposeAsync()
    {
        using (var scope = Services.CreateScope())
            await scope.ServiceProvider.GetRequiredService<DataContext>().Database.EnsureDeletedAsync();
        await base.DisposeAsync();
    }
}
