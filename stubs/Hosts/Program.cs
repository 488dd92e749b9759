/*
 * Stand-in for the hosts ClientLite talks to, which are not rebuilt here: the sign-in service, its
 * token refresh, the Connections hub (SignalR) and the update feed. It is a plain local host so the
 * program starts and its hub jobs can be driven, with nothing taken from any real service: any
 * non-empty user name and password sign in, the hub answers every action as done, and a person
 * types the portal's calls to the client on this console. All of it listens on http://localhost:5000.
 */
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using ClientLiteDR;
using Microsoft.AspNetCore.SignalR;
using static ClientLiteDR.cServerResponse;

WebApplicationBuilder oBuilder = WebApplication.CreateBuilder(args);
oBuilder.WebHost.UseUrls(oBuilder.Configuration["urls"] ?? "http://localhost:5000");
oBuilder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
oBuilder.Services.AddSignalR();
WebApplication oApp = oBuilder.Build();

// The hub accepts only a bearer token this host issued (SignalR's WebSockets pass it as access_token).
oApp.Use(async (context_in, next_in) =>
{
    if (context_in.Request.Path.StartsWithSegments("/connectionsHub"))
    {
        string sToken = context_in.Request.Query["access_token"].ToString();
        if (string.IsNullOrEmpty(sToken))
        {
            sToken = context_in.Request.Headers.Authorization.ToString().Replace("Bearer ", "");
        }
        if (!Hosts.s_oAccessTokens.ContainsKey(sToken))
        {
            context_in.Response.StatusCode = StatusCodes.Status401Unauthorized;
            return;
        }
    }
    await next_in();
});

oApp.MapPost("/api/auth/signin", (SignInRequest request_in) =>
{
    if (string.IsNullOrEmpty(request_in.userName) || string.IsNullOrEmpty(request_in.password))
    {
        return Results.Unauthorized();
    }
    cAuthenticatedUserDR oUser = new cAuthenticatedUserDR { TokenGrant = Hosts.NewGrant() };
    oUser.User.PlusWebUserId = Hosts.s_oUserIds.GetOrAdd(request_in.userName, _ => Hosts.s_oUserIds.Count + 1);
    return Results.Ok(oUser);
});

oApp.MapPost("/api/auth/refresh", (RefreshRequest request_in) =>
{
    if (request_in.refreshToken == null || !Hosts.s_oRefreshTokens.TryRemove(request_in.refreshToken, out _))
    {
        return Results.Unauthorized();
    }
    return Results.Ok(Hosts.NewGrant());
});

oApp.MapGet("/update.xml", () => Results.File(Path.Combine(AppContext.BaseDirectory, "update.xml"), "application/xml"));
oApp.MapHub<ConnectionsHub>("/connectionsHub");

await oApp.StartAsync();
Console.WriteLine("Stand-in hosts on " + string.Join(", ", oApp.Urls) + ". " + Hosts.USAGE);
await Hosts.RunConsole(oApp.Services.GetRequiredService<IHubContext<ConnectionsHub>>());
await oApp.WaitForShutdownAsync();

record SignInRequest(string? userName, string? password);

record RefreshRequest(string? existingToken, string? refreshToken, int PortalID);

/// <summary>
/// The Connections hub: answers each action as done, and pushes the answer back to the caller for
/// the two actions the client sends without waiting (Test Connection and the service options).
/// </summary>
class ConnectionsHub : Hub
{
    public override Task OnConnectedAsync()
    {
        Hosts.s_sConnectionId = Context.ConnectionId;
        Console.WriteLine("Client connected: " + Context.ConnectionId);
        return base.OnConnectedAsync();
    }

    public async Task<ServerResponse> HandleActionAsync(RequestPayload payload_in)
    {
        Console.WriteLine("HandleActionAsync " + payload_in);
        ServerResponse oResponse = new ServerResponse { CurrentAction = payload_in.ActionType, Success = true, Message = payload_in.ActionType + " done", Data = payload_in.Data };
        if (payload_in.ActionType == ActionType.PreServiceChecks)
        {
            oResponse.Data = new PreServiceChecksResponseDR { Success = true, Message = "No errors" };
        }
        else if (payload_in.ActionType == ActionType.GetServiceOptions)
        {
            oResponse.Data = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "options.json"))).RootElement;
        }
        if (payload_in.ActionType == ActionType.Command || payload_in.ActionType == ActionType.GetServiceOptions)
        {
            await Clients.Caller.SendAsync("HandleClientActionAsync", oResponse);
        }
        return oResponse;
    }
}

/// <summary>
/// The tokens this host issued, the client last connected, and the console on which a person
/// plays the portal's part.
/// </summary>
static class Hosts
{
    public const string USAGE = "Commands: serial | steps <appointmentTypeId> <clientId> <first> <last> | begin | cancel | resume | resumestep <name> | brake | accel";

    public static readonly ConcurrentDictionary<string, bool> s_oAccessTokens = new();
    public static readonly ConcurrentDictionary<string, bool> s_oRefreshTokens = new();
    public static readonly ConcurrentDictionary<string, int> s_oUserIds = new();
    public static string s_sConnectionId = "";
    private static string s_sSerial = "";

    public static tokenGrant NewGrant()
    {
        tokenGrant oGrant = new tokenGrant
        {
            AccessToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
            RefreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)),
            ExpiresIn = 3600
        };
        s_oAccessTokens[oGrant.AccessToken] = true;
        s_oRefreshTokens[oGrant.RefreshToken] = true;
        return oGrant;
    }

    /// <summary>Reads commands until the console closes; each calls the client and prints what came back.</summary>
    public static async Task RunConsole(IHubContext<ConnectionsHub> hub_in)
    {
        string? sLine;
        while ((sLine = Console.ReadLine()) != null)
        {
            string[] asWords = sLine.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (asWords.Length == 0)
            {
                continue;
            }
            try
            {
                ISingleClientProxy oClient = hub_in.Clients.Client(s_sConnectionId);
                using CancellationTokenSource oTimeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
                switch (asWords[0])
                {
                    case "serial" when asWords.Length == 1:
                        cDeviceDetailModel oDetail = await oClient.InvokeAsync<cDeviceDetailModel>("GetConnectedSerial", oTimeout.Token);
                        s_sSerial = oDetail.Serial;
                        Console.WriteLine(JsonSerializer.Serialize(oDetail));
                        break;
                    case "steps" when asWords.Length == 5 && int.TryParse(asWords[1], out int iAppointmentTypeId) && long.TryParse(asWords[2], out long lClientId):
                        ServiceStepsRequestModel oRequest = new ServiceStepsRequestModel
                        {
                            AppointmentTypeId = iAppointmentTypeId,
                            ClientId = lClientId,
                            ClientFirstName = asWords[3],
                            ClientLastName = asWords[4],
                            SerialNumber = s_sSerial
                        };
                        List<ServiceStepModel> olSteps = await oClient.InvokeAsync<List<ServiceStepModel>>("GetServiceSteps", oRequest, oTimeout.Token);
                        Console.WriteLine(JsonSerializer.Serialize(olSteps));
                        break;
                    case "begin" when asWords.Length == 1:
                        await oClient.SendAsync("BeginService", new ServerResponse { CurrentAction = ActionType.Command, Success = true, Message = "BeginService" }, s_sSerial);
                        Console.WriteLine("BeginService sent for serial " + s_sSerial);
                        break;
                    case "resumestep" when asWords.Length == 2:
                        await oClient.SendAsync("ResumeServiceStep", asWords[1]);
                        Console.WriteLine("ResumeServiceStep sent");
                        break;
                    case "cancel" or "resume" or "brake" or "accel" when asWords.Length == 1:
                        string sMethod = asWords[0] switch
                        {
                            "cancel" => "CancelService",
                            "resume" => "ResumeService",
                            "brake" => "BeginBrakeCalibration",
                            _ => "BeginAcceleratorCalibration"
                        };
                        await oClient.SendAsync(sMethod);
                        Console.WriteLine(sMethod + " sent");
                        break;
                    default:
                        Console.WriteLine(USAGE);
                        break;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed: " + ex.Message);
            }
        }
    }
}
