// Stand-in for the timesheet backend that can't be had here: the tenant directory and every
// ITimesheetApi route, over the seed data in seed.json and what the app submits (kept in memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using MobileTimesheet.Models;
using MobileTimesheet.Models.Enums;
using MobileTimesheet.Models.Requests;
using MobileTimesheet.Models.Responses;

var app = WebApplication.CreateBuilder(args).Build();
var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var gate = new object();
var tokens = new Dictionary<string, string>();
var timesheets = new List<TimesheetResponse>();
var attachments = new List<(string DocRef, string DocCode, Attachment File)>();
long nextPk = 1, nextDocRef = 1, nextFilePk = 1;

// The seed's history: days before today, as the backend already holds them.
foreach (var day in seed["timesheets"].AsArray())
{
    timesheets.Add(new TimesheetResponse
    {
        Pk = nextPk++, EmployeeNumber = (string)day["employeeNumber"], Date = DateTime.Today.AddDays(-(int)day["daysAgo"]),
        Status = Enum.Parse<TimesheetStatus>((string)day["status"]), DocRef = $"TS{nextDocRef++:D6}",
        Project = (string)day["project"], Location = (string)day["location"], Activity = (string)day["activity"],
        Shiftcode = (string)day["shiftcode"], App1PostID = (string)day["app1PostID"],
        TimesheetDailies = new[] { new TimesheetDetailRequest { Pk = nextPk++, WorkType = "NW", StartTime = (string)day["start"], EndTime = (string)day["end"] } }
    });
}

JsonNode UserOf(string employeeNumber) =>
    seed["users"].AsArray().FirstOrDefault(u => (string)u["employeeNumber"] == employeeNumber);
User ProfileOf(JsonNode u) => new User
{
    EmployeeNumber = (string)u["employeeNumber"], Name = (string)u["name"],
    Position = (string)u["position"], Department = (string)u["department"]
};
IResult Error(string message, int status = 400) => Results.Json(new ErrorResponse { Message = message }, statusCode: status);

// The tenant directory: each tenant's API lives on this same server.
app.MapGet("/tenants.json", (HttpRequest request) => seed["tenants"].AsArray().Select(t =>
    new TenantIDUrlResponses { key = (string)t, value = $"{request.Scheme}://{request.Host}" }));

app.MapPost("/api/login", (LoginRequest login) =>
{
    var user = UserOf(login.EmployeeId);
    if (user == null || (string)user["password"] != login.Password) return Error("Incorrect user ID or password");
    var token = Guid.NewGuid().ToString("N");
    lock (gate) tokens[token] = login.EmployeeId;
    var profile = ProfileOf(user);
    return Results.Json(new LoginResponse
    {
        Token = token, Id = profile.EmployeeNumber, EmployeeNumber = profile.EmployeeNumber,
        Name = profile.Name, Department = profile.Department, Position = profile.Position
    });
});

// Everything below the login needs the session's bearer token.
app.Use(async (context, next) =>
{
    var path = context.Request.Path.Value ?? "";
    var header = context.Request.Headers.Authorization.ToString();
    bool known;
    lock (gate) known = header.StartsWith("Bearer ") && tokens.ContainsKey(header.Substring(7));
    if (path.StartsWith("/api/") && path != "/api/login" && !known)
    {
        context.Response.StatusCode = StatusCodes.Status401Unauthorized;
        return;
    }
    await next();
});

app.MapPost("/api/profile", (ProfileRequest request) =>
    UserOf(request.EmployeeNumber) is JsonNode user ? Results.Json(ProfileOf(user)) : Error("Employee not found", 404));

foreach (var catalog in new[] { "shifts", "projects", "locations", "overtimes", "supervisors" })
{
    app.MapGet($"/api/{catalog}", () => Results.Content(seed[catalog].ToJsonString(), "application/json"));
}

// A day's worked hours as minutes from its date; an end marked "+" falls on the next day.
(DateTime, DateTime) Span(SubmitTimesheetRequest day)
{
    var work = day.TimesheetDailies.First(d => d.WorkType == "NW");
    DateTime At(string time) => day.Date.Date.AddHours(int.Parse(time.Substring(0, 2))).AddMinutes(int.Parse(time.Substring(2, 2)))
        .AddDays(time.EndsWith("+") ? 1 : 0);
    return (At(work.StartTime), At(work.EndTime));
}

app.MapPost("/api/timesheets", (List<SubmitTimesheetRequest> days) =>
{
    lock (gate)
    {
        var errors = new List<ErrorSubmitTimesheetResponse>();
        var accepted = new List<SubmitTimesheetRequest>();
        foreach (var day in days)
        {
            var (start, end) = Span(day);
            var others = timesheets.Where(t => t.EmployeeNumber == day.EmployeeNumber && t.Status != TimesheetStatus.Cancelled && t.Pk != day.Pk)
                .Cast<SubmitTimesheetRequest>().Concat(accepted);
            if (end > start && others.Any(o => { var (s, e) = Span(o); return start < e && s < end; }))
            {
                errors.Add(new ErrorSubmitTimesheetResponse { Message = $"Exists overlapped timesheet on {day.Date:dd MMM yyyy}", Date = day.Date });
            }
            accepted.Add(day);
        }

        if (errors.Any()) return Results.BadRequest(new SubmitTimesheetResponse { Errors = errors });

        var docRef = $"TS{nextDocRef++:D6}";
        foreach (var day in days)
        {
            timesheets.RemoveAll(t => t.Pk == day.Pk && day.Pk != 0);
            var stored = JsonSerializer.Deserialize<TimesheetResponse>(JsonSerializer.Serialize(day));
            stored.Pk = day.Pk != 0 ? day.Pk : nextPk++;
            stored.Status = TimesheetStatus.Submitted;
            stored.DocRef = docRef;
            foreach (var detail in stored.TimesheetDailies.Where(d => d.Pk == 0)) detail.Pk = nextPk++;
            timesheets.Add(stored);
        }
        return Results.Json(new SubmitTimesheetResponse { DocRef = docRef });
    }
});

app.MapPost("/api/timesheets/search", (GetTimesheetRequest request) =>
{
    lock (gate)
    {
        return timesheets.Where(t => t.EmployeeNumber == request.EmployeeNumber &&
            t.Date.Date >= request.TimesheetDateFrom.Date && t.Date.Date <= request.TimesheetDateTo.Date).OrderBy(t => t.Date).ToList();
    }
});

app.MapPost("/api/timesheets/cancel", (List<CancelTimesheetRequest> requests) =>
{
    lock (gate)
    {
        var missing = requests.Where(r => timesheets.All(t => t.Pk != r.Pk)).ToList();
        if (missing.Any())
        {
            return Results.BadRequest(new SubmitTimesheetResponse
            {
                Errors = missing.Select(r => new ErrorSubmitTimesheetResponse { Message = "Timesheet not found", Date = r.TimesheetDate }).ToList()
            });
        }
        foreach (var request in requests)
        {
            var stored = timesheets.First(t => t.Pk == request.Pk);
            stored.IsCancelRequested = true;
            stored.CancelRemark = request.CancelRemark;
        }
        return Results.Json(new SubmitTimesheetResponse { DocRef = requests.FirstOrDefault()?.DocumentReference });
    }
});

app.MapPost("/api/attachments", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    foreach (var file in form.Files)
    {
        using var memory = new MemoryStream();
        await file.CopyToAsync(memory);
        lock (gate)
        {
            attachments.Add((form["docRef"], form["docCode"], new Attachment
            {
                FilePk = nextFilePk++, FileName = file.FileName, FileString = Convert.ToBase64String(memory.ToArray())
            }));
        }
    }
    return Results.Json(new AttachmentResponse { Message = $"{form.Files.Count} file(s) uploaded" });
});

app.MapGet("/api/attachments/{docRef}/{docCode}", (string docRef, string docCode) =>
{
    lock (gate) return attachments.Where(a => a.DocRef == docRef && a.DocCode == docCode).Select(a => a.File).ToList();
});

app.MapGet("/api/attachments/file/{filePk:long}", (long filePk) =>
{
    lock (gate)
    {
        var found = attachments.FirstOrDefault(a => a.File.FilePk == filePk).File;
        return found != null ? Results.Json(found) : Results.Json(new AttachmentResponse { Message = "Attachment not found" }, statusCode: 404);
    }
});

app.MapPost("/api/attachments/delete", (List<DeleteAttachmentRequest> requests) =>
{
    lock (gate)
    {
        var removed = attachments.RemoveAll(a => requests.Any(r => r.FilePk == a.File.FilePk));
        return removed == 0
            ? Results.Json(new AttachmentResponse { Message = "Attachment not found" }, statusCode: 404)
            : Results.Json(new AttachmentResponse { Message = $"{removed} file(s) deleted" });
    }
});

app.Run();
