/*
 * Tests the file cabinet repository against the database of the class fixture. Each test first
 * seeds rows through app.Db, which saves them. It then calls the repository in a fresh scope
 * through app.With and checks the view model that comes back. All tests in the class share one
 * database, so each test uses its own client ids (C1, C2 in one test, D1, D2 in another) to keep
 * its rows apart.
 */
using Briletro.Data.Models;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;

namespace Briletro.Tests;

public class FileCabinetRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public FileCabinetRepositoryTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Every row defaults to folder Tax, period 2023 and document W2, so a test overrides one field
    /// to make a row miss exactly one filter.
    /// </summary>
    private static SharepointFileStructureLocalReference File(string client, string type, string name, string folder = "Tax", string period = "2023", string doc = "W2") =>
        new() { ClientId = client, ClientType = type, FileName = name, SharepointFolderName = folder, Period = period, DocumentType = doc };

    private static GuestUserList Guest(string client, string type) => new() { Client = client, ClientType = type };

    /// <summary>
    /// This flattens the result into (client, file name) pairs and sorts them, so the assertions do
    /// not depend on the order the repository returns.
    /// </summary>
    private static IEnumerable<(string, string)> Names(SharePointFileListViewModel result) =>
        result.fileListViews.SelectMany(v => v.ReferenceFiles.Select(f => (v.GuestInfo.Client, f.FileName))).Order();

    [Fact]
    public async Task GetDocumentTypes_lists_the_types_in_the_folders_id_list_and_none_without_ids()
    {
        var types = new[] { "W2", "1099", "K1" }.Select(t => new ManageDocumentType { DocumentType = t }).ToArray();
        await app.Db(async db => db.ManageDocumentTypes.AddRange(types));
        Task<DocumentTypesListViewModel> Get(string ids) => app.With<IFileCabinetRepository, DocumentTypesListViewModel>(r =>
            r.GetDocumentTypes(new DocumentTypesListViewModel { FolderInfo = new AzureRenameFolderName { DocumentTypeIds = ids } }));

        // The list mixes ", " and "," separators and ends with types[2].Id + 10, an id past every
        // inserted type. The expected result is only K1 and W2, and 1099 is left out because its
        // id is not in the list.
        var listed = await Get($"{types[0].Id}, {types[2].Id},{types[2].Id + 10}");
        Assert.Equal(new[] { "K1", "W2" }, listed.DocumentInfo.Select(d => d.DocumentType).Order());
        // Null ids are expected to give null DocumentInfo, and an empty string is expected to
        // leave both StatusCode and DocumentInfo null.
        Assert.Null((await Get(null)).DocumentInfo);
        var empty = await Get("");
        Assert.Equal((null, null), (empty.StatusCode, empty.DocumentInfo));
    }

    [Fact]
    public async Task GetFiles_groups_each_guests_files_by_client_and_type_and_404_without_guests()
    {
        // C1 has one "company" row and one "Company" row, and both are expected in the result, so
        // the client type must match regardless of case. C1's "individual" row must not appear for
        // the company guest. Guest C3 has no rows and adds nothing.
        await app.Db(async db => db.SharepointFileStructureLocalReferences.AddRange(File("C1", "company", "a"), File("C1", "Company", "b"),
            File("C1", "individual", "x"), File("C2", "individual", "c")));
        var result = await app.With<IFileCabinetRepository, SharePointFileListViewModel>(r => r.GetFiles(new SharePointFileListViewModel
        { fileListViews = new() { new() { GuestInfo = Guest("C1", "company") }, new() { GuestInfo = Guest("C2", "individual") }, new() { GuestInfo = Guest("C3", "company") } } }));
        Assert.Equal(200, result.StatusCode);
        Assert.Equal(new[] { ("C1", "a"), ("C1", "b"), ("C2", "c") }, Names(result));

        // A model with no guests at all is expected to give 404 with FailureStatus false.
        var none = await app.With<IFileCabinetRepository, SharePointFileListViewModel>(r => r.GetFiles(new SharePointFileListViewModel()));
        Assert.Equal((404, false), (none.StatusCode, none.FailureStatus));
    }

    [Fact]
    public async Task GetFilesByFolder_filters_by_folder_and_by_period_and_document_when_given()
    {
        // Row a passes every filter, while b differs only by period, c only by document and d only
        // by folder. Row e belongs to another client.
        await app.Db(async db => db.SharepointFileStructureLocalReferences.AddRange(File("D1", "company", "a"), File("D1", "company", "b", period: "2024"),
            File("D1", "company", "c", doc: "1099"), File("D1", "company", "d", folder: "Bank"), File("D2", "company", "e")));
        Task<SharePointFileListViewModel> Get(int? period, string doc) => app.With<IFileCabinetRepository, SharePointFileListViewModel>(r =>
            r.GetFilesByFolder(new SharePointFileListViewModel { FolderName = "Tax", Period = period, DocumentName = doc, fileListViews = new() { new() { GuestInfo = Guest("D1", "company") } } }));

        // With no period or document given, only the folder and client filters apply. This leaves
        // a, b and c, while d (Bank) and e (D2) drop out.
        Assert.Equal(new[] { ("D1", "a"), ("D1", "b"), ("D1", "c") }, Names(await Get(null, null)));
        // Adding period 2023 and document W2 drops b and c as well.
        Assert.Equal(new[] { ("D1", "a") }, Names(await Get(2023, "W2")));
    }

    [Fact]
    public async Task GetFolderList_orders_active_folders_hiding_internal_and_mailing_unless_unlocked()
    {
        await app.Db(async db =>
        {
            // Each tuple holds a folder name, a Status and a serial order. The Old folder (Status
            // "1") is expected never to be listed. Bank's order of 1 puts it before Tax's order of
            // 2.
            var folders = new[] { ("Tax", "0", 2), ("Bank", "0", 1), ("Old", "1", 0), ("Internal Documents", "0", 3), ("Mailing Correspondence", "0", 4) }
                .Select(f => (new AzureRenameFolderName { AzureFolderName = f.Item1, Status = f.Item2, FolderType = "company" }, f.Item3)).ToArray();
            db.AzureRenameFolderNames.AddRange(folders.Select(f => f.Item1));
            // This individual-type folder must not show up for the company guests queried below.
            db.AzureRenameFolderNames.Add(new AzureRenameFolderName { AzureFolderName = "Personal", Status = "0", FolderType = "individual" });
            // The order rows below read f.Item1.Id, which is only known after the folders are
            // saved.
            await db.SaveChangesAsync();
            db.FolderOrderMaintainTables.AddRange(folders.Select(f => new FolderOrderMaintainTable { FolderId = f.Item1.Id, SerialOrder = f.Item2 }));
            // Client 1 has no status row, client 2 has "n" and client 3 has "y". Only "y" is
            // expected to unlock Mailing Correspondence.
            db.AzureFolderStatusForClients.AddRange(new AzureFolderStatusForClient { ClientType = "company", ClientId = 2, FolderStatus = "n" },
                new AzureFolderStatusForClient { ClientType = "company", ClientId = 3, FolderStatus = "y" });
        });
        async Task<IEnumerable<string>> Get(int client) => (await app.With<IFileCabinetRepository, AzureFileListViewModel>(r =>
            r.GetFolderList(new AzureFileListViewModel { GuestInfo = new GuestUserList { ClientType = "company", ClientId = client } }))).AzureFoldersInfo.Select(f => f.AzureFolderName);

        Assert.Equal(new[] { "Bank", "Tax" }, await Get(1));
        Assert.Equal(new[] { "Bank", "Tax" }, await Get(2));
        // Mailing Correspondence comes last because its serial order is 4. Internal Documents
        // stays hidden even for the unlocked client.
        Assert.Equal(new[] { "Bank", "Tax", "Mailing Correspondence" }, await Get(3));
    }
}
