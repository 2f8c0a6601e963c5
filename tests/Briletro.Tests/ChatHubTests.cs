/*
 * Checks the chat hub end to end: two SignalR clients run over long polling inside the in-memory
 * test server, and the one that connected first must receive the other's join notice and message.
 */
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR.Client;

namespace Briletro.Tests;

public class ChatHubTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public ChatHubTests(AppFixture app) => this.app = app;

    private HubConnection Connect(List<string> seen)
    {
        var server = app.Server;
        var connection = new HubConnectionBuilder()
            .WithUrl(new Uri(server.BaseAddress, "chatHub"), o =>
            {
                o.Transports = HttpTransportType.LongPolling;
                // The test server has no real socket, so each HTTP request goes through its
                // in-memory handler.
                o.HttpMessageHandlerFactory = _ => server.CreateHandler();
            }).Build();
        connection.On<string>("ReceiveMessage", m => { lock (seen) seen.Add(m); });
        return connection;
    }

    [Fact]
    public async Task Broadcasts_joined_notice_and_messages_to_all_clients()
    {
        var first = new List<string>();
        var second = new List<string>();
        await using var a = Connect(first);
        await using var b = Connect(second);
        // Starting b before a makes b a member before a joins, so b can receive a's join notice.
        await b.StartAsync();
        await a.StartAsync();
        await a.InvokeAsync("SendMessage", "hello");

        var expected = new[] { a.ConnectionId + " has joined", a.ConnectionId + ": hello" };
        // Messages arrive asynchronously, so this polls for up to about 10 seconds (100 waits of
        // 100 ms).
        for (var i = 0; i < 100 && !expected.All(e => second.Contains(e)); i++) await Task.Delay(100);
        Assert.Equal(expected, second.Where(expected.Contains).ToArray());
    }
}
