using Briletro.StandIns;

namespace Briletro.Tests;

[CollectionDefinition("StandIns")]
public class StandInCollection : ICollectionFixture<StandInFixture> { }

/// <summary>The outside services' stand-ins, hosted in the test process on a fresh state folder.</summary>
public class StandInFixture : IAsyncLifetime
{
    public string State { get; } = Directory.CreateTempSubdirectory("briletro-state-").FullName;
    private StandIn standIn;

    public async Task InitializeAsync() => standIn = await StandIn.StartAsync(State);

    public async Task DisposeAsync()
    {
        await standIn.DisposeAsync();
        Directory.Delete(State, true);
    }
}
