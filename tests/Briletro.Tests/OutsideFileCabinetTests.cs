/*
 * Exercises the file cabinet repository against a drive laid out as directories under si.State,
 * where each top-level folder is a library. Each test creates folders or files on disk, calls the
 * repository through app.With, then checks the disk, the returned Result and the rows read through
 * app.Db. Client folders follow library/Live/brand/office/client type/client id/folder. Token()
 * creates the two libraries before fetching a token, and the Graph tests reuse its access token
 * and site id for their later calls.
 */
using Briletro.Data.Models;
using Briletro.Repo.FileCabinetRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.FileCabinetModels;
using Microsoft.EntityFrameworkCore;

namespace Briletro.Tests;

/// <summary>
/// xUnit runs classes in the StandIns collection one after another, so they can share the files
/// under si.State. StandInFixture comes in through the constructor as that collection's fixture,
/// while AppFixture is created per class.
/// </summary>
[Collection("StandIns")]
public class OutsideFileCabinetTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    private readonly StandInFixture si;
    public OutsideFileCabinetTests(AppFixture app, StandInFixture si) => (this.app, this.si) = (app, si);

    /// <summary>
    /// Builds a path under si.State/drive: Drive("cabinet-a", "Live") gives
    /// State/drive/cabinet-a/Live.
    /// </summary>
    private string Drive(params string[] path) => Path.Combine([si.State, "drive", .. path]);

    /// <summary>
    /// Creating both library directories first means the library lists returned later include the
    /// two cabinets that Libraries expects.
    /// </summary>
    private Task<Result> Token()
    {
        Directory.CreateDirectory(Drive("cabinet-a"));
        Directory.CreateDirectory(Drive("cabinet-b"));
        return app.With<IFileCabinetRepository, Result>(r => r.GetAccessTokenForGraphAPI());
    }

    /// <summary>
    /// Keeps only libraries whose name starts with cabinet-, so other libraries in the shared drive
    /// do not upset the comparisons, and formats each one as its name and web URL separated by a
    /// space.
    /// </summary>
    private static IEnumerable<string> Mine(List<Library> list) => list.Where(l => l.Name.StartsWith("cabinet-")).Select(l => $"{l.Name} {l.WebUrl}");

    private static readonly string[] Libraries =
        { "cabinet-a https://files-tenant.example/sites/DocumentCabinet/cabinet-a", "cabinet-b https://files-tenant.example/sites/DocumentCabinet/cabinet-b" };

    /// <summary>
    /// Uploads one file per byte array into library cabinet-a. File i goes to folders[i], so
    /// folders needs at least as many entries as there are files. Every other folder attribute is
    /// fixed, which gives Live/taxleaf/10/company/55/&lt;folder&gt;.
    /// </summary>
    private Task<SharePointFileUploadViewModel> Upload(string[] folders, params byte[][] files) => app.With<IFileCabinetRepository, SharePointFileUploadViewModel>(r => r.UploadFiles(
        new SharePointFileUploadViewModel
        {
            Result = new Result { LibraryId = "cabinet-a" },
            FileListModel = files.Select((f, i) => new FilesDetails { FileData = f, FileModel = new SharepointFileStructureLocalReference
                { DocumentType = "W2", Year = "2023", ClientId = "55", Brand = "taxleaf", OfficeId = "10", ClientType = "company", SharepointFolderName = folders[i], FileType = "pdf" } }).ToList()
        }));

    [Fact]
    public async Task UploadFiles_names_files_from_variable_sequence_after_taken_names_and_records_them()
    {
        // The sequence year,document_type,unknown,client_id with Year 2023, document type W2 and
        // client 55 gives the base name 2023-W2-55; the unknown token adds nothing.
        string folder = Directory.CreateDirectory(Drive("cabinet-a", "Live", "taxleaf", "10", "company", "55", "W2")).FullName;
        await app.Db(async db =>
        {
            db.ManageDocumentTypes.Add(new ManageDocumentType { DocumentType = "W2", VariableSequence = "year,document_type,unknown,client_id" });
            // Recording the base name as taken pushes the batch onto numbered names, so the two
            // files come back as 2023-W2-55-1.pdf and 2023-W2-55-2.pdf.
            db.SharepointFileStructureLocalReferences.Add(new SharepointFileStructureLocalReference { FileName = "2023-W2-55" });
        });

        var result = await Upload(["W2", "W2"], "%PDF w2"u8.ToArray(), "%PDF w2b"u8.ToArray());
        Assert.Equal((200, false, "File Added"), (result.StatusCode, result.FailureStatus, result.Massage));
        Assert.Equal(new[] { "%PDF w2", "%PDF w2b" }, new[] { "2023-W2-55-1.pdf", "2023-W2-55-2.pdf" }.Select(f => File.ReadAllText(Path.Combine(folder, f))));
        List<SharepointFileStructureLocalReference> rows = null;
        // Filtering on folder W2 and ordering by Id selects this upload's rows in insertion order.
        // The seeded taken-name row has no folder, so it is left out.
        await app.Db(async db => rows = await db.SharepointFileStructureLocalReferences.Where(_ => _.SharepointFolderName == "W2").OrderBy(_ => _.Id).ToListAsync());
        Assert.Equal(new[] { "2023-W2-55-1 Client Client Interaction 0", "2023-W2-55-2 Client Client Interaction 0" },
            rows.Select(r => $"{r.FileName} {r.UploadedFrom} {r.Section} {r.Status}"));
    }

    [Fact]
    public async Task UploadFiles_returns_404_and_records_no_file_of_the_batch_when_a_drive_folder_is_missing()
    {
        // Only the first file's folder exists; the second file's folder is never created.
        Directory.CreateDirectory(Drive("cabinet-a", "Live", "taxleaf", "10", "company", "55", "Kept"));
        var result = await Upload(["Kept", "Missing"], "%PDF"u8.ToArray(), "%PDF"u8.ToArray());
        // One missing folder fails the whole call with 404 and the failure flag set.
        Assert.Equal((404, true, "Folder does not exist"), (result.StatusCode, result.FailureStatus, result.Massage));
        // The repository does not create the missing folder.
        Assert.False(Directory.Exists(Drive("cabinet-a", "Live", "taxleaf", "10", "company", "55", "Missing")));
        // No row is saved for either file, including the one whose folder existed.
        await app.Db(async db => Assert.False(await db.SharepointFileStructureLocalReferences.AnyAsync(_ => _.SharepointFolderName == "Missing" || _.SharepointFolderName == "Kept")));
    }

    [Fact]
    public async Task GetAccessTokenForGraphAPI_returns_token_site_id_and_libraries()
    {
        var result = await Token();
        Assert.Equal((true, "Site Data Successfully Acquired."), (result.Status, result.Message));
        Assert.False(string.IsNullOrEmpty(result.AccessToken));
        // The returned site id names a JSON file under si.State/sites.
        Assert.True(File.Exists(Path.Combine(si.State, "sites", result.Id + ".json")));
        Assert.Equal(Libraries, Mine(result.librarylist));
    }

    [Fact]
    public async Task GetSiteId_returns_site_guid_of_document_cabinet()
    {
        var token = await Token();
        var result = await app.With<IFileCabinetRepository, Result>(r => r.GetSiteId(new Result { AccessToken = token.AccessToken }));
        Assert.True(result.Status);
        Assert.Equal(token.Id, result.Id);
        // A second lookup with the same token gives the same site id, and that id parses as a
        // GUID.
        Assert.True(Guid.TryParse(result.Id, out _));
    }

    [Fact]
    public async Task GetAllLibraries_lists_site_drives()
    {
        var token = await Token();
        var result = await app.With<IFileCabinetRepository, Result>(r => r.GetAllLibraries(new Result { Id = token.Id, AccessToken = token.AccessToken }));
        Assert.Equal((true, "Libraries retrieved successfully."), (result.Status, result.Message));
        Assert.Equal(Libraries, Mine(result.librarylist));
    }

    [Fact]
    public async Task GetAllLibraryFiles_lists_client_folder_files_within_dates()
    {
        string[] folder = { "cabinet-b", "Live", "taxleaf", "10", "company", "56", "Tax" };
        Directory.CreateDirectory(Drive(folder));
        // The files are written b first, then a, yet the result lists a first, so the listing
        // order does not follow write order.
        foreach (var name in new[] { "b.pdf", "a.pdf" }) File.WriteAllText(Drive([.. folder, name]), name);
        // Local helper that varies only the date window. The folder is addressed by library id
        // plus the brand, office, client type, client id and folder name in SharepointInfo.
        Task<Result> List(DateTime? start, DateTime? end) => app.With<IFileCabinetRepository, Result>(r => r.GetAllLibraryFiles(new Result
        {
            LibraryId = "cabinet-b", StartDate = start, EndDate = end,
            SharepointInfo = new SharepointParameter { Brand = "taxleaf", OfficeId = "10", ClientType = "company", ClientId = "56", SharepointFolderName = "Tax" }
        }));

        var all = await List(DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1));
        Assert.Equal((true, "Library contents retrieved successfully."), (all.Status, all.Message));
        // Each download URL is the Graph content address of the item by path:
        // drives/{library}/root:/{folder path}/{name}:/content.
        string url = "drives/cabinet-b/root:/Live/taxleaf/10/company/56/Tax/";
        Assert.Equal(new[] { $"a.pdf https://graph.microsoft.com/v1.0/{url}a.pdf:/content", $"b.pdf https://graph.microsoft.com/v1.0/{url}b.pdf:/content" },
            all.DriveItemList.Select(i => $"{i.Name} {i.DownloadUrl}"));
        // The web URL is the library's web URL followed by the folder path and the file name.
        Assert.Equal("https://files-tenant.example/sites/DocumentCabinet/cabinet-b/Live/taxleaf/10/company/56/Tax/a.pdf", all.DriveItemList[0].WebUrl);
        // Both files were just written, so a window starting tomorrow gives an empty list rather
        // than a failure.
        Assert.Empty((await List(DateTime.UtcNow.AddDays(1), DateTime.UtcNow.AddDays(2))).DriveItemList);
    }

    [Fact]
    public async Task UplaodLibraryFile_puts_file_data_into_library()
    {
        var token = await Token();
        var result = await app.With<IFileCabinetRepository, Result>(r => r.UplaodLibraryFile(new Result { LibraryId = "cabinet-b", AccessToken = token.AccessToken, FileData = "png"u8.ToArray() }));
        Assert.Equal((true, "File uploaded successfully."), (result.Status, result.Message));
        // The bytes land in a fixed folder under a fixed name, test.png under ERP-CRM Enhancement
        // (ERP Dev). Beyond the library id and the data, the request does not affect where they
        // go.
        Assert.Equal("png"u8.ToArray(), File.ReadAllBytes(Drive("cabinet-b", "ERP-CRM Enhancement (ERP Dev)", "test.png")));
    }

    [Fact]
    public async Task CreateFolderIfNotExist_creates_missing_folder_and_accepts_existing_one()
    {
        var token = await Token();
        // Only the parent folder Live exists, so the first call must create New Client beneath it.
        Directory.CreateDirectory(Drive("cabinet-a", "Live"));
        Task<bool> Create() => app.With<IFileCabinetRepository, bool>(r => r.CreateFolderIfNotExist("cabinet-a", "Live/New Client", token.AccessToken));
        Assert.True(await Create());
        Assert.True(Directory.Exists(Drive("cabinet-a", "Live", "New Client")));
        // A second call on the folder, which now exists, still returns true.
        Assert.True(await Create());
    }
}
