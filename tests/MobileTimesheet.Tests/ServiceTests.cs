/*
 * Tests the local timesheet service and the authentication service against local storage alone,
 * with network access switched off in the constructor. Drafts are added out of date order and then
 * edited, stepped through and deleted; one record per status checks which query returns which
 * statuses; validation is fed overlapping and non-submittable sets; offline attachments are stored
 * and removed by key. The authentication tests check that offline login needs a saved online login
 * with the same password, and that logout clears the session.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Responses;
using MobileTimesheet.Services;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.Timesheet;
using Xamarin.Essentials;
using Xunit;
using static MobileTimesheet.Tests.ModelTests;

namespace MobileTimesheet.Tests
{
    public class LocalTimesheetServiceTests : DeviceTest
    {
        /// <summary>
        /// A new service is created for each test, because xUnit builds a fresh instance of the
        /// class for every fact.
        /// </summary>
        private readonly LocalTimesheetService _service = new LocalTimesheetService();

        public LocalTimesheetServiceTests()
        {
            // Offline, the service reads the cached list alone.
            Connectivity.NetworkAccess = NetworkAccess.None;
        }

        [Fact]
        public async Task DraftsAreAddedInDateOrderEditedSteppedAndDeleted()
        {
            // The days are added third, first, second, so the expected order can only come from
            // sorting by date, not from insertion order.
            var third = Day(new DateTime(2026, 3, 12), 8, 17);
            var first = Day(new DateTime(2026, 3, 10), 8, 17);
            var second = Day(new DateTime(2026, 3, 11), 8, 17);
            foreach (var day in new[] { third, first, second })
            {
                await _service.AddTimesheet(day);
            }

            second.ProjectCode = "P2";
            await _service.EditTimesheet(second);

            var all = (await _service.GetAllTimesheets()).ToList();
            Assert.Equal(new[] { first.Id, second.Id, third.Id }, all.Select(x => x.Id));
            Assert.Equal("P2", all[1].ProjectCode);
            // Stepping forward from the first day yields the second. Stepping past either end
            // returns null rather than wrapping around.
            Assert.Equal(second.Id, (await _service.GetNextTimesheet(first.Id)).Id);
            Assert.Null(await _service.GetNextTimesheet(third.Id));
            Assert.Null(await _service.GetPrevTimesheet(first.Id));

            await _service.DeleteTimesheet(second.Id);
            // Once the middle day is deleted, the step from the first day lands on the third.
            Assert.Equal(third.Id, (await _service.GetNextTimesheet(first.Id)).Id);
        }

        [Fact]
        public async Task StatusGroupsCollectTheirStatuses()
        {
            // Every status is added on the same day, so the groups can differ only by the statuses
            // they select.
            foreach (TimesheetStatus status in Enum.GetValues(typeof(TimesheetStatus)))
            {
                var day = Day(new DateTime(2026, 3, 10), 8, 17);
                day.Status = status;
                await _service.AddTimesheet(day);
            }

            // Sorting by enum value makes each comparison independent of the order the service
            // returns. The expected arrays are therefore written in enum order.
            async Task<TimesheetStatus[]> Statuses(IObservable<System.Collections.Generic.IEnumerable<Timesheet>> list) =>
                (await list).Select(x => x.Status).OrderBy(x => x).ToArray();

            Assert.Equal(new[] { TimesheetStatus.Draft, TimesheetStatus.Accepted, TimesheetStatus.Updated }, await Statuses(_service.GetMyDraftTimesheets()));
            Assert.Equal(new[] { TimesheetStatus.Submitted, TimesheetStatus.Rejected, TimesheetStatus.Processed, TimesheetStatus.Failed, TimesheetStatus.Updating }, await Statuses(_service.GetMySubmittedTimesheets()));
            Assert.Equal(new[] { TimesheetStatus.Approved }, await Statuses(_service.GetMyApprovedTimesheets()));
            Assert.Equal(new[] { TimesheetStatus.Cancelled }, await Statuses(_service.GetMyCancelledTimesheets()));
        }

        [Fact]
        public void ValidationRefusesOverlapsAndSetsWithNothingToSubmit()
        {
            var date = new DateTime(2026, 3, 10);
            var submitted = Day(date, 8, 12);
            submitted.Status = TimesheetStatus.Submitted;

            // A set whose only day is already Submitted leaves nothing to submit, and validation
            // throws a message starting "No available timesheets".
            var error = Assert.Throws<Exception>(() => _service.ValidateTimesheets(new[] { submitted }));
            Assert.StartsWith("No available timesheets", error.Message);

            // Submitted 08:00–12:00 against a new 11:00–13:00 overlaps by one hour. An
            // already-submitted day still counts for overlap.
            Assert.Throws<Exception>(() => _service.ValidateTimesheets(new[] { submitted, Day(date, 11, 13) }));
            // 22:00 the day before, running to 06:00 the next day, crosses into the 05:00–10:00
            // day. The overlap check therefore honours the next-day flag.
            Assert.Throws<Exception>(() => _service.ValidateTimesheets(new[] { Day(date.AddDays(-1), 22, 6, nextDay: true), Day(date, 5, 10) }));

            // 08:00–12:00 and 13:00–17:00 do not meet, so this set passes without throwing.
            _service.ValidateTimesheets(new[] { submitted, Day(date, 13, 17) });
        }

        [Fact]
        public async Task AnOfflineAttachmentIsRemovedFromItsList()
        {
            await _service.AddOfflineAttachments("Attachment_A", new[] { new Attachment { FileName = "a.jpg" }, new Attachment { FileName = "b.jpg" } });

            // Removal matches by file name within the list stored under the key, leaving the other
            // entry in place.
            await _service.RemoveOfflineAttachment("Attachment_A", "a.jpg");

            Assert.Equal(new[] { "b.jpg" }, (await _service.GetOfflineAttachments("Attachment_A")).Select(x => x.FileName));
        }
    }

    public class AuthenticationOfflineTests : DeviceTest
    {
        private readonly AuthenticationService _service = new AuthenticationService();

        [Fact]
        public async Task OfflineLoginNeedsAnEarlierOnlineLoginAndTheSamePassword()
        {
            // Nothing has been saved yet, so offline login is refused before any password check.
            var refused = await Assert.ThrowsAsync<Exception>(() => _service.ProceedOfflineLoginAsync("E1", "pw"));
            Assert.Equal("Offline login not available", refused.Message);

            // The stored value is the hash of employee number and password. Offline login later
            // hashes the typed password the same way to compare.
            await _service.SaveLoginResponse(new LoginResponse { Token = "t", EmployeeNumber = "E1", Name = "Ann" }, PasswordHelper.HashPassword("E1", "pw"));

            var offline = await _service.ProceedOfflineLoginAsync("E1", "pw");
            Assert.True(offline.IsOffline);
            Assert.Equal(("E1", "Ann"), (offline.EmployeeNumber, offline.Name));
            var wrong = await Assert.ThrowsAsync<Exception>(() => _service.ProceedOfflineLoginAsync("E1", "bad"));
            Assert.Equal("Incorrect user ID or password", wrong.Message);
        }

        [Fact]
        public async Task LogoutClearsTheSession()
        {
            // Any string works as the hash here, because this test never logs in offline.
            await _service.SaveLoginResponse(new LoginResponse { Token = "t", EmployeeNumber = "E1", Name = "Ann" }, "hash");
            Assert.True(await _service.IsLogin());
            // The token is kept in secure storage, not in the plain preferences.
            Assert.Equal(("t", null), ((await _service.GetLoginResponse()).Token, Preferences.Get("ACCESS_TOKEN_KEY", (string)null)));

            await _service.Logout();

            Assert.False(await _service.IsLogin());
            // After logout the stored response comes back with an empty token, not null.
            Assert.Equal("", (await _service.GetLoginResponse()).Token);
            Assert.True(_service.IsProcessLogout);
        }
    }
}
