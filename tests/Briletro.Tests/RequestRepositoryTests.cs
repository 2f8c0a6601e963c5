/*
 * Tests the request repository: notification wording, action notes, action status changes with
 * their tracking logs, read flags, the client dashboard merge, office folders, staff assignment
 * and SOS rows. The Run and Read helpers wrap the fixture's With and Db calls, so each test makes
 * one repository call and reads back only the rows it seeded. Most seeds include rows meant to be
 * filtered out, so the assertions check exclusion as well as inclusion.
 */
using Briletro.Data.Contexts;
using Briletro.Data.Models;
using Briletro.Repo.RequestRepositories;
using Briletro.Repo.ViewModels;
using Briletro.Repo.ViewModels.RequestModels;
using Microsoft.EntityFrameworkCore;
using Action = Briletro.Data.Models.Action;

namespace Briletro.Tests;

public class RequestRepositoryTests : IClassFixture<AppFixture>
{
    private readonly AppFixture app;
    public RequestRepositoryTests(AppFixture app) => this.app = app;

    /// <summary>
    /// Resolves IRequestRepository through the fixture and returns the result of the given call.
    /// </summary>
    private Task<T> Run<T>(Func<IRequestRepository, Task<T>> call) => app.With(call);

    /// <summary>
    /// Runs a query inside a Db callback and carries its result out through the captured local.
    /// </summary>
    private async Task<T> Read<T>(Func<DataContext, Task<T>> query)
    {
        T value = default;
        await app.Db(async db => value = await query(db));
        return value;
    }

    [Fact]
    public async Task GetNotifications_words_each_notification_from_its_own_row_and_404_when_none()
    {
        // A single timestamp is used so the two client 5 rows differ by exactly one hour; the
        // expected list puts the newer one first.
        var now = DateTime.Now;
        await app.Db(async db => db.ClientNotifications.AddRange(
            new ClientNotification { ClientId = 5, ClientType = "company", Reference = "order", Action = "create", SectionId = 11, AddedOn = now },
            new ClientNotification { ClientId = 5, ClientType = "company", Reference = "bookkeeping", Action = "tracking", TrackingStatus = "On Hold", SectionId = 12, AddedOn = now.AddHours(-1) },
            new ClientNotification { ClientId = 6, ClientType = "company", Reference = "order", Action = "edit", SectionId = 13, AddedOn = now }));

        // Filtering on ClientId 5 and ClientType "company" leaves out the client 6 row.
        var list = await Run(r => r.GetNotifications(new ClientDashboardNotificationListViewModel { ClientId = 5, ClientType = "company" }));
        Assert.Equal(200, list.StatusCode);
        // The wording depends on Reference and Action. "order"/"create" gives the congratulation
        // text with SectionId as the invoice ID; "bookkeeping"/"tracking" gives the project status
        // text with TrackingStatus.
        Assert.Equal(new[] { "Congratulations! An order with invoice ID #11 has been successfully created.", "The status of the project with ID #12 has changed to On Hold." },
            list.NotificationList.Select(n => n.NotificationMassage));

        // No rows have type "individual", so the call returns 404 with FailureStatus false.
        var none = await Run(r => r.GetNotifications(new ClientDashboardNotificationListViewModel { ClientId = 5, ClientType = "individual" }));
        Assert.Equal((404, false), (none.StatusCode, none.FailureStatus));
    }

    [Fact]
    public async Task UpdateNotes_sets_text_and_keeps_read_status_when_zero()
    {
        var notes = new[] { new ActionNote { ActionId = 1, Note = "a", ReadStatus = 1 }, new ActionNote { ActionId = 1, Note = "b", ReadStatus = 1 } };
        await app.Db(async db => db.ActionNotes.AddRange(notes));

        // Rows are matched by Id. A ReadStatus of 0 keeps the stored value, so the first note ends
        // as ("a2", 1), while 2 is written through for the second.
        var result = await Run(r => r.UpdateNotes(new NoteListViewModel { ActionNoteList = new() {
            new ActionNote { Id = notes[0].Id, Note = "a2", ReadStatus = 0 }, new ActionNote { Id = notes[1].Id, Note = "b2", ReadStatus = 2 } } }));
        Assert.Equal(200, result.StatusCode);
        var rows = await Read(db => db.ActionNotes.Where(n => n.ActionId == 1).OrderBy(n => n.Id).ToListAsync());
        Assert.Equal(new[] { ("a2", 1), ("b2", 2) }, rows.Select(n => (n.Note, n.ReadStatus)));
    }

    [Fact]
    public async Task AddNotes_stores_each_note_unread()
    {
        // The first note asks for ReadStatus 3 and the second sets none; both are expected to be
        // stored as 0.
        var result = await Run(r => r.AddNotes(new NoteListViewModel { ActionNoteList = new() {
            new ActionNote { ActionId = 4, Note = "first", AddedByUser = 9, ReadStatus = 3 }, new ActionNote { ActionId = 4, Note = "second", AddedByUser = 8 } } }));
        Assert.Equal(200, result.StatusCode);
        // The returned list carries the generated Ids of the inserted notes.
        Assert.All(result.ActionNoteList, n => Assert.NotEqual(0, n.Id));

        var rows = await Read(db => db.ActionNotes.Where(n => n.ActionId == 4).OrderBy(n => n.Id).ToListAsync());
        Assert.Equal(new[] { (4u, "first", (uint?)9, 0), (4u, "second", 8u, 0) }, rows.Select(n => (n.ActionId, n.Note, n.AddedByUser, n.ReadStatus)));
        // AddedAt is filled by the repository, since the input notes leave it unset.
        Assert.All(rows, n => Assert.NotNull(n.AddedAt));
    }

    [Fact]
    public async Task UpdateActionStatus_sets_status_and_logs_it()
    {
        var action = new Action { Subject = "s", Status = 0, CreationDate = DateTime.Now };
        await app.Db(async db => db.Actions.Add(action));

        // The action's ClientId string "7" is expected to be parsed into the log's numeric
        // StuffId.
        var result = await Run(r => r.UpdateActionStatus(new RequetViewModel { ActionModel = new Action { Id = action.Id, Status = 2, ClientId = "7" } }));
        Assert.Equal(200, result.StatusCode);
        Assert.Equal(2, (await Read(db => db.Actions.SingleAsync(a => a.Id == action.Id))).Status);
        var log = await Read(db => db.TrackingLogs.SingleAsync(l => l.SectionId == action.Id));
        // The log records the new status, with SectionId as the action id and RelatedTableName
        // "actions".
        Assert.Equal((7u, 2u, action.Id, "actions"), (log.StuffId, log.StatusValue, log.SectionId, log.RelatedTableName));
        // The window allows for CreatedTime being stamped during the call.
        Assert.InRange(log.CreatedTime, DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));

        var missing = await Run(r => r.UpdateActionStatus(new RequetViewModel { ActionModel = new Action { Id = action.Id + 100, Status = 2, ClientId = "7" } }));
        // An unknown action gives 404 with FailureStatus true, unlike the list calls in this
        // class, which report false on 404.
        Assert.Equal((404, true, "Action Not Found"), (missing.StatusCode, missing.FailureStatus, missing.Massage));
    }

    [Fact]
    public async Task ViewActionLogs_lists_the_actions_logs_with_status_names()
    {
        // Only the first two rows match both SectionId 903 and table "actions"; the "orders" row
        // and the 904 row must be excluded.
        await app.Db(async db => db.TrackingLogs.AddRange(
            new TrackingLog { StuffId = 7, StatusValue = 1, SectionId = 903, RelatedTableName = "actions" },
            new TrackingLog { StuffId = 8, StatusValue = 7, SectionId = 903, RelatedTableName = "actions" },
            new TrackingLog { StuffId = 7, StatusValue = 2, SectionId = 903, RelatedTableName = "orders" },
            new TrackingLog { StuffId = 7, StatusValue = 2, SectionId = 904, RelatedTableName = "actions" }));

        var result = await Run(r => r.ViewActionLogs(new TrackingLogListViewModel { ActionId = 903 }));
        Assert.Equal(200, result.StatusCode);
        // Status values map to names (1 Started, 7 Canceled), StuffId is returned as ClientId, and
        // SectionId as ActionId.
        Assert.Equal(new[] { (7u, "Started", 903u), (8u, "Canceled", 903u) }, result.logList.OrderBy(l => l.Id).Select(l => (l.ClientId, l.StatusName, l.ActionId)));
    }

    [Fact]
    public async Task GetActionStatus_lists_the_statuses()
    {
        var result = await Run(r => r.GetActionStatus());
        Assert.Equal(200, result.StatusCode);
        // A fixed list with no seeding; these are the names ViewActionLogs uses for status values.
        Assert.Equal(new[] { (0, "New"), (1, "Started"), (2, "Completed"), (6, "Resolved"), (7, "Canceled") }, result.StatusList.Select(s => (s.StatusId, s.StatusName)));
    }

    [Fact]
    public async Task UpdateNotificationReadStatus_marks_the_given_rows_read()
    {
        var actions = new[] { new Action { Subject = "a" }, new Action { Subject = "b" } };
        var news = new NewsAndUpdate { Subject = "n" };
        var note = new ClientNotification { ClientId = 1 };
        await app.Db(async db => { db.Actions.AddRange(actions); db.NewsAndUpdates.Add(news); db.ClientNotifications.Add(note); });

        var result = await Run(r => r.UpdateNotificationReadStatus(new NotificationListViewModel
        {
            ActionList = new() { new Action { Id = actions[1].Id } },
            NewsAndUpdateList = new() { new NewsAndUpdate { Id = news.Id } },
            ClientNotificationList = new() { new ClientNotification { Id = note.Id } }
        }));
        Assert.Equal(200, result.StatusCode);
        // Only the second action was listed, so the first must stay unread.
        Assert.Equal(new[] { false, true }, await Read(db => db.Actions.Where(a => a.Subject == "a" || a.Subject == "b").OrderBy(a => a.Id).Select(a => a.IsNotificationRead).ToListAsync()));
        Assert.True(await Read(db => db.NewsAndUpdates.Where(n => n.Id == news.Id).Select(n => n.IsNotificationRead).SingleAsync()));
        Assert.True(await Read(db => db.ClientNotifications.Where(n => n.Id == note.Id).Select(n => n.IsNotificationRead).SingleAsync()));
    }

    [Fact]
    public async Task NotificationDashboard_merges_the_clients_unread_notifications()
    {
        var now = DateTime.Now;
        await app.Db(async db =>
        {
            // For client 15 as company, only the unread actions with AssignToClientType 1 qualify,
            // so "read" and "individual" drop out.
            db.Actions.AddRange(
                new Action { Subject = "old", ClientIdForGuest = "15", AssignToClientType = 1, CreationDate = now.AddDays(-1) },
                new Action { Subject = "new", ClientIdForGuest = "15", AssignToClientType = 1, CreationDate = now },
                new Action { Subject = "read", ClientIdForGuest = "15", AssignToClientType = 1, CreationDate = now, IsNotificationRead = true },
                new Action { Subject = "individual", ClientIdForGuest = "15", AssignToClientType = 2, CreationDate = now });
            // News rows are matched on the string ClientId "15".
            db.NewsAndUpdates.AddRange(new NewsAndUpdate { Subject = "news", ClientId = "15", ClientType = 1 }, new NewsAndUpdate { Subject = "other", ClientId = "6", ClientType = 1 });
            // Client notifications are matched on ClientType "company", and the SubReference is
            // expected to surface as Subject.
            db.ClientNotifications.AddRange(new ClientNotification { SubReference = "note", ClientId = 15, ClientType = "company" }, new ClientNotification { SubReference = "x", ClientId = 15, ClientType = "individual" });
        });

        var result = await Run(r => r.NotificationDashboard(new ClientDashboardNotificationListViewModel { ClientId = 15, ClientType = "company" }));
        Assert.Equal(200, result.StatusCode);
        // The merged list holds actions newest first, then news, then client notifications, each
        // tagged with its source in TableFrom.
        Assert.Equal(new[] { ("Action Table", "new"), ("Action Table", "old"), ("News & Updates Table", "news"), ("Client Notification Table", "note") },
            result.ListModel.Select(n => (n.TableFrom, n.Subject)));
    }

    [Fact]
    public async Task GetOfficeFolders_lists_active_office_folders_in_serial_order()
    {
        // Tuples are (name, type, status); only Office folders with status "0", A and B, should be
        // listed.
        var folders = new[] { ("A", "Office", "0"), ("B", "Office", "0"), ("C", "Office", "1"), ("D", "Client", "0") }
            .Select(f => new AzureRenameFolderName { AzureFolderName = f.Item1, FolderType = f.Item2, Status = f.Item3 }).ToArray();
        await app.Db(async db => db.AzureRenameFolderNames.AddRange(folders));
        // SerialOrder counts down by position (A=4, B=3, C=2, D=1), so the expected B-then-A order
        // shows sorting by ascending SerialOrder. This uses the folder Ids from the previous
        // callback.
        await app.Db(async db => db.FolderOrderMaintainTables.AddRange(folders.Select((f, i) => new FolderOrderMaintainTable { FolderId = f.Id, SerialOrder = 4 - i })));

        var result = await Run(r => r.GetOfficeFolders());
        Assert.Equal(200, result.StatusCode);
        Assert.Equal(new[] { "B", "A" }, result.AzureFoldersInfo.Select(f => f.AzureFolderName));
    }

    [Fact]
    public async Task AssignedStaffList_lists_active_non_client_staff_of_the_office()
    {
        // Tuples are (Type, Status). Within office 3, staff[1] has type "5" and staff[2] has
        // status 0; both are expected to be left out.
        var staff = new[] { ("1", 1), ("5", 1), ("2", 0), ("3", 1), ("1", 1) }
            .Select(s => new Staff { FirstName = "S" + s.Item1, Type = s.Item1, Status = s.Item2 }).ToArray();
        await app.Db(async db => db.Staff.AddRange(staff));
        // The first four staff belong to office 3 and the fifth to office 4; staff[2] is also
        // linked to office 6.
        await app.Db(async db => db.OfficeStaffs.AddRange(staff.Select((s, i) => new OfficeStaff { OfficeId = i < 4 ? 3 : 4, StaffId = s.Id }).Append(new OfficeStaff { OfficeId = 6, StaffId = staff[2].Id })));

        var result = await Run(r => r.AssignedStaffList(new SOSAssignedStaffListViewModel { OfficeId = 3 }));
        Assert.Equal(200, result.StatusCode);
        Assert.Equal(new[] { staff[0].Id, staff[3].Id }, result.StaffList.Select(s => s.Id).Order());
        // Office 6 holds only the inactive staff[2], so the list is empty and the call gives 404.
        Assert.Equal(404, (await Run(r => r.AssignedStaffList(new SOSAssignedStaffListViewModel { OfficeId = 6 }))).StatusCode);
    }

    [Fact]
    public async Task UpdateSOS_sets_post_or_reply()
    {
        var sos = new SosNotification { Msg = "help", PostOrReply = 1 };
        await app.Db(async db => db.SosNotifications.Add(sos));

        var result = await Run(r => r.UpdateSOS(new RequestSOSViewModel { SosModel = new SosNotification { Id = sos.Id, PostOrReply = 2 } }));
        Assert.Equal(200, result.StatusCode);
        var row = await Read(db => db.SosNotifications.SingleAsync(s => s.Id == sos.Id));
        // Only PostOrReply was sent, and Msg keeps "help", so the update must not overwrite unsent
        // fields.
        Assert.Equal(("help", 2), (row.Msg, row.PostOrReply));
    }

    [Fact]
    public async Task DeleteSOS_removes_only_that_sos()
    {
        var sos = new[] { new SosNotification { Msg = "a" }, new SosNotification { Msg = "b" } };
        await app.Db(async db => db.SosNotifications.AddRange(sos));

        var result = await Run(r => r.DeleteSOS(new RequestSOSViewModel { SosModel = new SosNotification { Id = sos[0].Id } }));
        Assert.Equal(200, result.StatusCode);
        // Filtering on the two seeded messages ignores SOS rows written by other tests.
        Assert.Equal(new[] { "b" }, await Read(db => db.SosNotifications.Where(s => s.Msg == "a" || s.Msg == "b").Select(s => s.Msg).ToListAsync()));
    }
}
