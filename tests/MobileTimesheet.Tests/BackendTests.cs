/*
 * Exercises the app's services against a fresh TimesheetServer stub, registered in Splat's Locator
 * as the bootstrapper does, with no page involved. Most tests first sign in through the DEMO
 * tenant. They then check login errors, the profile's use of stored fields, catalog caching across
 * outages, overlap errors on submit, the merge of server days with local drafts, and attachments.
 * xUnit builds the class anew for each test, so the constructor gives every test its own server
 * and service instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Text;
using System.Threading.Tasks;
using MobileTimesheet.Commons;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Exceptions;
using Akavache;
using AutoMapper;
using MobileTimesheet.MapperProfiles;
using MobileTimesheet.Services;
using MobileTimesheet.Services.Calendar;
using MobileTimesheet.Services.Employee.Authentication;
using MobileTimesheet.Services.Employee.Profile;
using MobileTimesheet.Services.Timesheet;
using MobileTimesheet.Services.Timesheet.Overtime;
using MobileTimesheet.Services.Timesheet.Project;
using MobileTimesheet.Services.Timesheet.Shift;
using MobileTimesheet.Services.Timesheet.Supervisor;
using Refit;
using Splat;
using Syreto.Services;
using Syreto.Services.Interfaces;
using Xamarin.Essentials;
using Xunit;
using static MobileTimesheet.Tests.ModelTests;

namespace MobileTimesheet.Tests
{
    public class BackendTests : DeviceTest
    {
        private readonly AuthenticationService _auth;

        public BackendTests()
        {
            Backend.UseTenantDirectory();
            // The services as the app's bootstrapper registers them.
            Locator.CurrentMutable.RegisterConstant(new ApiService<ITimesheetApi>(TimeSpan.FromMinutes(1), null), typeof(IApiService<ITimesheetApi>));
            Locator.CurrentMutable.RegisterConstant(_auth = new AuthenticationService(), typeof(IAuthenticationService));
            Locator.CurrentMutable.RegisterConstant(new HttpHelper(), typeof(IHttpHelper));
            Locator.CurrentMutable.RegisterConstant(new ProfileService(), typeof(IProfileService));
            Locator.CurrentMutable.RegisterConstant(new ProjectService(), typeof(IProjectService));
            Locator.CurrentMutable.RegisterConstant(new ShiftService(), typeof(IShiftService));
            Locator.CurrentMutable.RegisterConstant(new OvertimeService(), typeof(IOvertimeService));
            Locator.CurrentMutable.RegisterConstant(new SupervisorService(), typeof(ISupervisorService));
            Locator.CurrentMutable.RegisterConstant(new CalendarService(), typeof(ICalendarService));
        }

        /// <summary>
        /// The tenant must be resolved before Login, since GetApiUrl is what sets BaseEndpoint; the
        /// saved password is PasswordHelper's hash of the employee number and password, not the
        /// plain text.
        /// </summary>
        private async Task SignIn()
        {
            await _auth.GetApiUrl("DEMO");
            await _auth.SaveLoginResponse(await _auth.Login("E1001", "password1"), PasswordHelper.HashPassword("E1001", "password1"));
        }

        [Fact]
        public async Task TenantIsResolvedAndLoginChecksThePassword()
        {
            // An unknown tenant gives an empty string rather than an exception; DEMO gives the
            // server's own address, since its tenants.json maps every tenant to the host that was
            // asked.
            Assert.Equal("", await _auth.GetApiUrl("UNKNOWN"));
            Assert.Equal(Backend.Url, await _auth.GetApiUrl("DEMO"));
            Assert.Equal(Backend.Url, Constants.BaseEndpoint);
            // The checked-in Refit client is the one that runs.
            Assert.Equal("MobileTimesheetServicesITimesheetApi", Locator.Current.GetService<IApiService<ITimesheetApi>>().UserInitiated.GetType().Name);

            var login = await _auth.Login("E1001", "password1");
            Assert.Equal(("E1001", "Aisyah Rahman", "Operations"), (login.EmployeeNumber, login.Name, login.Department));
            // ThrowsAsync needs the exact type, so a refused login surfaces as a plain Exception
            // carrying the ErrorResponse message.
            var refused = await Assert.ThrowsAsync<Exception>(async () => await _auth.Login("E1001", "wrong"));
            Assert.Equal("Incorrect user ID or password", refused.Message);
        }

        [Fact]
        public async Task ProfileAsksTheServerOnlyWhenAStoredFieldIsMissing()
        {
            await SignIn();
            var profileService = Locator.Current.GetService<IProfileService>();
            Preferences.Set("EMPLOYEE_NAME_KEY", "Stored Name");

            // While every profile field is stored, the stored name wins over the server's.
            Assert.Equal("Stored Name", (await profileService.GetProfile()).Name);

            Preferences.Remove("EMPLOYEE_POSITION_KEY");
            // With the position key gone, the whole profile comes from the server, so the stored
            // name gives way to Aisyah Rahman and the fetched position is written back.
            var fetched = await profileService.GetProfile();
            Assert.Equal(("Aisyah Rahman", "Technician"), (fetched.Name, fetched.Position));
            Assert.Equal("Technician", Preferences.Get("EMPLOYEE_POSITION_KEY", ""));
        }

        [Fact]
        public async Task CatalogsAreFetchedThenServedFromTheCache()
        {
            await SignIn();
            var projects = Locator.Current.GetService<IProjectService>();
            var shifts = Locator.Current.GetService<IShiftService>();
            var calendar = Locator.Current.GetService<ICalendarService>();
            var supervisors = Locator.Current.GetService<ISupervisorService>();
            var overtimes = Locator.Current.GetService<IOvertimeService>();

            // These counts are the sizes of the seed's catalogs.
            Assert.Equal(2, (await projects.GetAllProjects()).Count);
            Assert.Equal(3, (await shifts.GetAllShifts()).Count);
            Assert.Equal(2, (await calendar.GetLocations()).Count);
            Assert.Equal(3, (await supervisors.GetSupervisors()).Count);
            // An empty stored overtime list is fetched again.
            await BlobCache.Secure.InsertObject<IList<Overtime>>("OVERTIME_KEY", new List<Overtime>());
            // The shift code picks a subset of the overtimes: NIGHT gives OT1 alone here, and DAY
            // gives two further down.
            Assert.Equal(new[] { "OT1" }, (await overtimes.GetOvertimes("NIGHT")).Select(x => x.Code));

            // With the server out of reach, the cached lists still answer until cleared, online too.
            await SecureStorage.SetAsync("URI_KEY", Constants.BaseEndpoint = "http://127.0.0.1:9");
            // Both the stored URI and BaseEndpoint now name port 9 of the loopback address, yet
            // three supervisors still come back, so the list is read from the cache while online.
            Assert.Equal(3, (await supervisors.GetSupervisors()).Count);
            Connectivity.NetworkAccess = NetworkAccess.None;
            Assert.Equal(2, (await projects.GetAllProjects()).Count);
            Assert.Equal(2, (await calendar.GetLocations()).Count);
            Assert.Equal(3, (await supervisors.GetSupervisors()).Count);
            Assert.Equal(2, (await overtimes.GetOvertimes("DAY")).Count);
            // Once the cache is cleared, with the network set to None, locations can no longer be
            // had; ThrowsAnyAsync accepts any exception type.
            calendar.ClearCache();
            await Assert.ThrowsAnyAsync<Exception>(async () => await calendar.GetLocations());
        }

        [Fact]
        public async Task SubmitReturnsTheDocRefAndReportsOverlapsByDate()
        {
            await SignIn();
            var service = new LocalTimesheetService();
            var date = new DateTime(2026, 3, 10);

            // The returned DocRef is the server's TS prefix followed by a six-digit counter.
            Assert.StartsWith("TS", await service.SubmitTimesheet(Day(date, 8, 17)));

            // The server counts two spans as overlapping when each starts before the other ends:
            // hours 16 to 20 against 8 to 17 give 16 < 17 and 8 < 20, so the whole request is
            // refused.
            var overlap = await Assert.ThrowsAsync<SubmitTimesheetException>(async () => await service.SubmitTimesheet(Day(date, 16, 20)));
            Assert.StartsWith("Exists overlapped", overlap.Message);
            // ErrorDates holds the date the server put on each error, here the one day submitted.
            Assert.Equal(new[] { date }, overlap.ErrorDates);
        }

        [Fact]
        public async Task AllTimesheetsMergeTheServersDaysWithLocalDrafts()
        {
            await SignIn();
            Locator.CurrentMutable.RegisterConstant(new MapperConfiguration(cfg => cfg.AddProfile<TimesheetProfile>()).CreateMapper(), typeof(IMapper));
            var service = new LocalTimesheetService();
            var submitted = Day(DateTime.Today.AddDays(-3), 8, 17);
            submitted.IsOvertime = true;
            // The overtime runs 17:00 to 19:30, and its total is kept as the text 2.30.
            submitted.Overtimes.Add(new Timesheet.TimeSheet_Overtime { OvertimeTypeCode = "OT1", ActualOvertimeHoursFrom = TimeSpan.FromHours(17), ActualOvertimeHoursTo = new TimeSpan(19, 30, 0), TotalActualOvertimeHours = "2.30" });
            await service.SubmitTimesheet(submitted);
            await service.AddTimesheet(Day(DateTime.Today.AddDays(-2), 8, 17));

            var all = (await service.RefreshTimesheets()).ToList();

            // The submitted day, three days back, comes before the draft from two days back.
            Assert.Equal(new[] { TimesheetStatus.Submitted, TimesheetStatus.Draft }, all.Select(x => x.Status));
            var server = all[0];
            // The codes sent come back resolved into names and descriptions, and the overtime type
            // code OT1 becomes 1.5 OT [ 1700 - 2200 ].
            Assert.Equal(("OFFSHORE PLATFORM A", "8.00 AM TO 5.00 PM", "1 - OFFSHORE WORK"), (server.ProjectName, server.Shift.Description, server.Activity.Description));
            Assert.Equal((TimeSpan.FromHours(17), "2.30", "1.5 OT [ 1700 - 2200 ]"), (server.WorkedHoursTo, server.Overtimes.Single().TotalActualOvertimeHours, server.OvertimeTypeName));
        }

        [Fact]
        public async Task AttachmentsGoUpAreListedAndDeleted()
        {
            await SignIn();
            var service = new LocalTimesheetService();
            var bytes = Encoding.UTF8.GetBytes("receipt");

            // TS9 matches no submitted timesheet; the server stores any docRef and docCode pair it
            // is given.
            await service.SubmitAttachment(new[] { new StreamPart(new MemoryStream(bytes), "receipt.txt", "text/plain") }, "TS9", "TS");

            var listed = (await service.GetOnlineAttachments("TS9", "TS")).Single();
            // The server returns the file as the Base64 of the bytes sent.
            Assert.Equal(("receipt.txt", Convert.ToBase64String(bytes)), (listed.FileName, listed.FileString));
            Assert.Equal("receipt.txt", (await service.GetAttachmentDetail(listed.FilePk)).FileName);
            await service.RemoveOnlineAttachment(listed.FilePk, listed.FileName);
            // After the delete, the same pair lists nothing.
            Assert.Empty(await service.GetOnlineAttachments("TS9", "TS"));
        }
    }
}
