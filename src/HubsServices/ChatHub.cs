/*
 * SignalR hub that broadcasts to every connected client on ReceiveMessage, announcing each new
 * connection and relaying messages prefixed with the sender's connection id.
 */
using Microsoft.AspNetCore.SignalR;

namespace Briletro.Repo.HubsServices
{
    public sealed class ChatHub : Hub
    {
        public override async Task OnConnectedAsync()
        {
            await Clients.All.SendAsync("ReceiveMessage", Context.ConnectionId + " has joined");
        }
        public async Task SendMessage(string message)
        {
            await Clients.All.SendAsync("ReceiveMessage", Context.ConnectionId + ": " + message);
        }
       
    }
}
