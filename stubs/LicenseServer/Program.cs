// Stand-in for the licence server that the activation dialog posts to: it always refuses.
// Every POST to / is answered with 403 Forbidden; it never makes or sends a licence.
var app = WebApplication.Create(args);
app.MapPost("/", () => Results.StatusCode(StatusCodes.Status403Forbidden));
app.Run();
