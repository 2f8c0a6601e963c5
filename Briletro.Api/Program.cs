/*
 * Configures and starts the web host. It registers a MariaDB-backed DataContext, scoped
 * repositories, typed HttpClient services and SignalR. It then makes sure the database exists and
 * serves ChatHub at /chatHub. All registrations must come before Build, because the container is
 * fixed after it.
 */
using Briletro.Data.Contexts;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.HelperModels.EmailHelper;
using Briletro.Repo.HelperModels.SignInHelpers;
using Briletro.Repo.HelperModels.TokenHelper;
using Briletro.Repo.HubsServices;
using Briletro.Repo.PaymentRepositories;
using Briletro.Repo.RequestRepositories;
using Briletro.Repo.StaffLoginRepositories;
using Briletro.Repo.StaffRepositories;
using Briletro.Repo.WebRepositories;
using Microsoft.EntityFrameworkCore;

var builder = WebApplication.CreateBuilder(args);

// The server version is given explicitly, so the provider does not open a connection at startup to
// detect it.
builder.Services.AddDbContext<DataContext>(options =>
    options.UseMySql(builder.Configuration.GetConnectionString("DefaultConnection"), new MariaDbServerVersion(new Version(10, 11))));
builder.Services.AddScoped<ITokenManager, TokenManager>();
builder.Services.AddScoped<IMailRepository, MailRepository>();
builder.Services.AddScoped<IStaffLoginRepositories, StaffLoginRepository>();
builder.Services.AddScoped<IWebRepository, WebRepository>();
builder.Services.AddHttpClient<ISignInHelper, SignInHelper>();
builder.Services.AddHttpClient<IFileCabinetRepository, FileCabinetRepository>();
builder.Services.AddHttpClient<IStaffRepository, StaffRepository>();
builder.Services.AddHttpClient<IRequestRepository, RequestRepository>();
builder.Services.AddHttpClient<IPaymentRepository, PaymentRepository>();
builder.Services.AddSignalR();

var app = builder.Build();

// DataContext is scoped, so it is resolved inside a temporary scope. EnsureCreated builds the
// database and tables only when the database does not exist, and leaves an existing one untouched.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<DataContext>().Database.EnsureCreated();
}

app.MapHub<ChatHub>("/chatHub");
app.Run();

public partial class Program { }
